namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Executions_CancelExecution through <see cref="DB.Executions_CancelExecution"/>.
/// </summary>
public sealed class Executions_CancelExecution(int? Execution_Id)
{
    public void Execute() => DB.Executions_CancelExecution(Execution_Id);
    public void ExecuteNonQuery() => DB.Executions_CancelExecution(Execution_Id);
}
