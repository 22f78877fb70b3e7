namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of LogMessages_Extended, with the columns its readers use.
/// </summary>
public sealed partial class LogMessages_Extended
{
    public string Category_Name { get; set; }
    public byte[] Details_Bytes { get; set; }
    public int LogMessage_Id { get; set; }
    public DateTime? Logged_Date { get; set; }
    public int Message_Level { get; set; }
    public string Message_Text { get; set; }
}
