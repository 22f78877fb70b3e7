namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFileVersions_ModifiedInstances, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFileVersions_ModifiedInstances
{
    public int? ConfigurationFile_Id { get; set; }
    public string Instance_Name { get; set; }
    public int? Version_Number { get; set; }
}
