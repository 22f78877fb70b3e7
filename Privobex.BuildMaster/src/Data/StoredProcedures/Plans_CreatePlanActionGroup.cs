using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Plans_CreatePlanActionGroup by name: a new action group in the plan of a deployable and
/// environment of an application.
/// </summary>
public sealed class Plans_CreatePlanActionGroup(int? Deployable_Id, int? Environment_Id, int? Application_Id, int? ActionGroup_Id, int? Server_Id, string Server_Variable_Name, string Active_Indicator,
    string ActionGroup_Name, string ActionGroup_Description, string Predicate_Configuration, int? PlanActionGroup_Sequence, int? Execution_Id)
    : StoredProcedure("Plans_CreatePlanActionGroup", Arg.Int("@Deployable_Id", Deployable_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Application_Id", Application_Id),
        Arg.Int("@ActionGroup_Id", ActionGroup_Id, ParameterDirection.InputOutput), Arg.Int("@Server_Id", Server_Id), Arg.Text("@Server_Variable_Name", Server_Variable_Name), Arg.YN("@Active_Indicator", Active_Indicator),
        Arg.Text("@ActionGroup_Name", ActionGroup_Name), Arg.Text("@ActionGroup_Description", ActionGroup_Description), Arg.Text("@Predicate_Configuration", Predicate_Configuration),
        Arg.Int("@PlanActionGroup_Sequence", PlanActionGroup_Sequence), Arg.Int("@Execution_Id", Execution_Id))
{
    /// <summary>
    /// The new action group's id, once executed.
    /// </summary>
    public int? ActionGroup_Id => this.Output<int?>("@ActionGroup_Id");
}
