namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ExtensionConfigurations, with the columns its readers use.
/// </summary>
public sealed partial class ExtensionConfigurations
{
    public int ExtensionConfiguration_Id { get; set; }
    public string Profile_Name { get; set; }
    public string Extension_Configuration { get; set; }
}
