using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the oldest action group pages, where an action group (the plan) is placed in an
/// application's environment, for one deployable or all, and a placement may override the group's settings.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>
    /// The oldest pages' form: a new action group in the application's environment, or (with Plan_Id) a link
    /// to that group. The predicate's description is not kept: the pages show the predicate from its configuration.
    /// </summary>
    public static Plans_CreatePlanActionGroup Plans_CreatePlanActionGroup(int? PlanActionGroup_Id, int? Plan_Id, int? PlanActionGroup_Sequence, int? Deployable_Id, int? Environment_Id,
        int? Application_Id, int? Server_Id, string Server_Variable_Name, string OverridesReferenced_Indicator, string Active_Indicator, string ActionGroup_Name, string ActionGroup_Description,
        string Predicate_Configuration, string Predicate_Description)
        => new(Deployable_Id, Environment_Id, Application_Id, Plan_Id, Server_Id, Server_Variable_Name, Active_Indicator, ActionGroup_Name, ActionGroup_Description, Predicate_Configuration,
            PlanActionGroup_Sequence, null);

    /// <summary>Saves the settings of the action group itself (those of every placement that does not override them).</summary>
    public static StoredProcedure Plans_UpdateActionGroup(int? Plan_Id, string Active_Indicator, string ActionGroup_Name, string ActionGroup_Description, string Predicate_Configuration,
        string Predicate_Description)
        => new("Plans_UpdateActionGroup", Arg.Int("@Plan_Id", Plan_Id), Arg.YN("@Active_Indicator", Active_Indicator), Arg.Text("@ActionGroup_Name", ActionGroup_Name),
            Arg.Text("@ActionGroup_Description", ActionGroup_Description), Arg.Text("@Predicate_Configuration", Predicate_Configuration));

    /// <summary>Saves a placement: its server and deployable, and whether (and with what) it overrides the group's settings.</summary>
    public static StoredProcedure Plans_UpdatePlanActionGroup(int? PlanActionGroup_Id, string OverridesReferenced_Indicator, string Active_Indicator, string ActionGroup_Name,
        string ActionGroup_Description, string Predicate_Configuration, string Predicate_Description, int? Server_Id, int? Deployable_Id)
        => new("Plans_UpdatePlanActionGroup", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.YN("@OverridesReferenced_Indicator", OverridesReferenced_Indicator),
            Arg.YN("@Active_Indicator", Active_Indicator), Arg.Text("@ActionGroup_Name", ActionGroup_Name), Arg.Text("@ActionGroup_Description", ActionGroup_Description),
            Arg.Text("@Predicate_Configuration", Predicate_Configuration), Arg.Int("@Server_Id", Server_Id), Arg.Int("@Deployable_Id", Deployable_Id));
}
