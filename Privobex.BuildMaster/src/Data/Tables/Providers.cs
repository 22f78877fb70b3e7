namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Providers, with the columns its readers use.
/// </summary>
public sealed partial class Providers
{
    public int? ExecuteOn_Server_Id { get; set; }
    public string Provider_Configuration { get; set; }
    public string Provider_Description { get; set; }
    public int Provider_Id { get; set; }
    public string Provider_Name { get; set; }
    public string ProviderType_Code { get; set; }
}
