namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ApiKeyAccessLogs, with the columns its readers use.
/// </summary>
public sealed partial class ApiKeyAccessLogs
{
    public int ApiKeyAccessLog_Id { get; set; }
    public string ApiKey_Text { get; set; }
    public DateTime? Request_Date { get; set; }
    public string Request_Url { get; set; }
    public string Response_StatusCode { get; set; }
}
