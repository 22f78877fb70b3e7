using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IImportedScopedExecutionLogEntry : ITableValuedInput
{
    int Execution_Id { get; }
    int Scope_Sequence { get; }
    int LogEntry_Sequence { get; }
    int LogEntry_Level { get; }
    byte[] LogEntry_Text { get; }
    DateTime LogEntry_Date { get; }
}
