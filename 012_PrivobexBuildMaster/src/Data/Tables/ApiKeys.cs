namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ApiKeys, with the columns its readers use.
/// </summary>
public sealed partial class ApiKeys
{
    public string ApiKey_Configuration { get; set; }
}
