using Microsoft.Data.SqlClient.Server;
using static Privobex.BuildMaster.Data.TableTypes.TableTypeRecord;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// One log entry of an execution scope, sent to Executions_AddLogEntries.
/// </summary>
public sealed class ScopedExecutionLogEntry : IScopedExecutionLogEntry
{
    public int LogEntry_Sequence { get; set; }
    public int LogEntry_Level { get; set; }
    public byte[] LogEntry_Text { get; set; }
    public DateTime LogEntry_Date { get; set; }

    public SqlDataRecord ToSqlDataRecord() => Create(
        (Int("LogEntry_Sequence"), this.LogEntry_Sequence),
        (Int("LogEntry_Level"), this.LogEntry_Level),
        (VarBinaryMax("LogEntry_Text"), this.LogEntry_Text),
        (DateTime("LogEntry_Date"), this.LogEntry_Date)
    );
}
