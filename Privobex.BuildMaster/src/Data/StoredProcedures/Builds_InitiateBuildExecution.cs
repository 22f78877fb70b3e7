namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_InitiateBuildExecution through <see cref="DB.Builds_InitiateBuildExecution"/>.
/// </summary>
public sealed class Builds_InitiateBuildExecution(int? Promotion_Id, string Plan_Name, DateTime? Start_Date, string Environment_Name, int? PipelineStageTarget_Index, int? PipelineStageDeploymentExecution_Id, int? Execution_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Builds_InitiateBuildExecution(Promotion_Id, Plan_Name, Start_Date, Environment_Name, PipelineStageTarget_Index, PipelineStageDeploymentExecution_Id, Execution_Id);
    public void ExecuteNonQuery() => DB.Builds_InitiateBuildExecution(Promotion_Id, Plan_Name, Start_Date, Environment_Name, PipelineStageTarget_Index, PipelineStageDeploymentExecution_Id, Execution_Id);
}
