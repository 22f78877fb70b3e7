namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ApiKeys, with the columns its readers use.
/// </summary>
public sealed partial class ApiKeys
{
    public int ApiKey_Id { get; set; }
    public string ApiKey_Text { get; set; }
    public string ApiKey_Description { get; set; }
    public string ApiKey_Configuration { get; set; }
}
