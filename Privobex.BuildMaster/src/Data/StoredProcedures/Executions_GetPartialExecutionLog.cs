using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Executions_GetPartialExecutionLog through <see cref="DB.Executions_GetPartialExecutionLog"/>.
/// </summary>
public sealed class Executions_GetPartialExecutionLog(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator, int? Max_LogEntry_Count)
{
    public IList<Tables.ScopedExecutionLogEntries> Execute() => DB.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count);
    public IEnumerable<Tables.ScopedExecutionLogEntries> Enumerate() => this.Execute();
}
