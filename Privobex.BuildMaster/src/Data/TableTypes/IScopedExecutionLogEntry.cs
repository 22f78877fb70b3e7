using Privobex.Data;

namespace Privobex.BuildMaster.Data.TableTypes;

/// <summary>
/// A row of the procedure's table-valued argument; only the columns are declared here.
/// </summary>
public interface IScopedExecutionLogEntry : ITableValuedInput
{
    int LogEntry_Sequence { get; }
    int LogEntry_Level { get; }
    byte[] LogEntry_Text { get; }
    DateTime LogEntry_Date { get; }
}
