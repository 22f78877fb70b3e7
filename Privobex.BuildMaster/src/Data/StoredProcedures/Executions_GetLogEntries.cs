using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Executions_GetLogEntries through <see cref="DB.Executions_GetLogEntries"/>.
/// </summary>
public sealed class Executions_GetLogEntries(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator)
{
    public IList<Tables.ScopedExecutionLogEntries> Execute() => DB.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator);
    public IEnumerable<Tables.ScopedExecutionLogEntries> Enumerate() => this.Execute();
}
