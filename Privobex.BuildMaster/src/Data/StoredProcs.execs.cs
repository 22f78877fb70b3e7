using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older error log entry and execution log pages' calls: a logged message read by its Guid, an
/// execution's log as plan actions, and a plan action's variables.
/// </summary>
public static partial class StoredProcs
{
    public static StoredProcedure LogMessages_GetMessage(Guid LogMessage_Guid)
        => new("LogMessages_GetMessageByGuid", Arg.Text("@LogMessage_Guid", LogMessage_Guid.ToString()));

    public static StoredProcedure Builds_GetExecutionLog(int? Execution_Id, int? PlanActionGroup_Id, int? Action_Sequence, int? Server_Id, string ShowVariableValues_Indicator, int? BuildExecution_PlanAction_Id)
        => new("Builds_GetExecutionLog", Arg.Int("@Execution_Id", Execution_Id), Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.Int("@Action_Sequence", Action_Sequence),
            Arg.Int("@Server_Id", Server_Id), Arg.YN("@ShowVariableValues_Indicator", ShowVariableValues_Indicator), Arg.Int("@BuildExecution_PlanAction_Id", BuildExecution_PlanAction_Id));
    public static StoredProcedure<Tables.Variable_Values> BuildExecutionPlanAction_GetVariableValues(int? BuildExecution_PlanAction_Id, string IncludeSensitive_Indicator)
        => new("BuildExecutionPlanAction_GetVariableValues", Arg.Int("@BuildExecution_PlanAction_Id", BuildExecution_PlanAction_Id), Arg.YN("@IncludeSensitive_Indicator", IncludeSensitive_Indicator));
}
