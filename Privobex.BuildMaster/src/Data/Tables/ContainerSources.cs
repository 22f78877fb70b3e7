namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ContainerSources, with the columns its readers use.
/// </summary>
public sealed partial class ContainerSources
{
    public int ContainerSource_Id { get; set; }
    public string ContainerSource_Name { get; set; }
    public string Registry_Url { get; set; }
    public string Credential_Name { get; set; }
}
