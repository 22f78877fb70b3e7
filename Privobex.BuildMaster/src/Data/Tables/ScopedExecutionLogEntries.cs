namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ScopedExecutionLogEntries, with the columns its readers use.
/// </summary>
public sealed partial class ScopedExecutionLogEntries
{
    public int? Execution_Id { get; set; }
    public DateTime LogEntry_Date { get; set; }
    public int LogEntry_Level { get; set; }
    public int LogEntry_Sequence { get; set; }
    public byte[] LogEntry_Text { get; set; }
    public int Scope_Sequence { get; set; }
}
