namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Executions_GetExecutionLogScopes through <see cref="DB.Executions_GetExecutionLogScopes"/>.
/// </summary>
public sealed class Executions_GetExecutionLogScopes(int? Execution_Id)
{
    public IList<Tables.ScopedExecutionLogs> Execute() => DB.Executions_GetExecutionLogScopes(Execution_Id);
    public IEnumerable<Tables.ScopedExecutionLogs> Enumerate() => this.Execute();
}
