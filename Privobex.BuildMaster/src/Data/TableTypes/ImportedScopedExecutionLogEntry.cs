using Microsoft.Data.SqlClient.Server;
using static Privobex.BuildMaster.Data.TableTypes.TableTypeRecord;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// One imported log entry, with its execution and scope, sent to Executions_ImportLogEntries.
/// </summary>
public sealed class ImportedScopedExecutionLogEntry : IImportedScopedExecutionLogEntry
{
    public int Execution_Id { get; set; }
    public int Scope_Sequence { get; set; }
    public int LogEntry_Sequence { get; set; }
    public int LogEntry_Level { get; set; }
    public byte[] LogEntry_Text { get; set; }
    public DateTime LogEntry_Date { get; set; }

    public SqlDataRecord ToSqlDataRecord() => Create(
        (Int("Execution_Id"), this.Execution_Id),
        (Int("Scope_Sequence"), this.Scope_Sequence),
        (Int("LogEntry_Sequence"), this.LogEntry_Sequence),
        (Int("LogEntry_Level"), this.LogEntry_Level),
        (VarBinaryMax("LogEntry_Text"), this.LogEntry_Text),
        (DateTime("LogEntry_Date"), this.LogEntry_Date)
    );
}
