namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ScopedExecutionLogs, with the columns its readers use.
/// </summary>
public sealed partial class ScopedExecutionLogs
{
    public DateTime? End_Date { get; set; }
    public int? HighestLogEntry_Level { get; set; }
    public int? Parent_Scope_Sequence { get; set; }
    public byte[] Scope_Name { get; set; }
    public int Scope_Sequence { get; set; }
    public DateTime Start_Date { get; set; }
}
