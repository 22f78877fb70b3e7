using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The calls of the oldest form, made by recipes and their editors: deployables, providers,
/// workflow-era builds, promotions and plans. The schema has none of these procedures (or has them
/// with other arguments), so most are run by name with the arguments the older callers give.
/// </summary>
public static partial class StoredProcs
{
    public static ScalarProcedure<int?> Applications_CreateOrUpdateDeployable(int? Deployable_Id, int? Application_Id, string Deployable_Name, string DeployableType_Code)
        => new("Applications_CreateOrUpdateDeployable", "@Deployable_Id", Arg.Int("@Deployable_Id", Deployable_Id, System.Data.ParameterDirection.InputOutput), Arg.Int("@Application_Id", Application_Id),
            Arg.Text("@Deployable_Name", Deployable_Name), Arg.Code("@DeployableType_Code", DeployableType_Code));
    public static StoredProcedure Releases_CreateOrUpdateRelease(int? Application_Id, string Release_Number, int? Workflow_Id, DateTime? Target_Date, string Release_Name, string Notes_Text, string ReleaseDeployables_Xml)
        => new("Releases_CreateOrUpdateRelease", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Int("@Workflow_Id", Workflow_Id), Arg.Date("@Target_Date", Target_Date),
            Arg.Text("@Release_Name", Release_Name), Arg.Text("@Notes_Text", Notes_Text), Arg.Text("@ReleaseDeployables_Xml", ReleaseDeployables_Xml));
    public static ScalarProcedure<long?> Releases_GetSortableReleaseNumber(int? Application_Id, string Release_Number, long? Numeric_Release_Number)
        => new("Releases_GetSortableReleaseNumber", "@Numeric_Release_Number", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number),
            new GenericDbParameter("@Numeric_Release_Number", System.Data.DbType.Int64, -1, System.Data.ParameterDirection.InputOutput, Numeric_Release_Number));
    public static Providers_CreateOrUpdateProvider Providers_CreateOrUpdateProvider(int? Provider_Id, string ProviderType_Code, int? ExecuteOn_Server_Id, string Provider_Name, string Provider_Description, string Provider_Configuration, string Internal_Indicator)
        => new(Provider_Id, ProviderType_Code, ExecuteOn_Server_Id, Provider_Name, Provider_Description, Provider_Configuration, Internal_Indicator);
    public static StoredProcedure<Tables.Providers> Providers_GetProvider(int? Provider_Id) => new("Providers_GetProvider", Arg.Int("@Provider_Id", Provider_Id));
    public static StoredProcedure DatabaseChangeScripts_AddDatabaseProvider(int? Provider_Id, int? Application_Id, int? Environment_Id)
        => new("DatabaseChangeScripts_AddDatabaseProvider", Arg.Int("@Provider_Id", Provider_Id), Arg.Int("@Application_Id", Application_Id), Arg.Int("@Environment_Id", Environment_Id));
    /// <summary>The schema's DatabaseChangeScripts_CreateOrUpdateChangeScript does this job, the deployable given last.</summary>
    public static ScalarProcedure<int?> DatabaseChangeScripts_CreateNewChangeScript(int? Application_Id, string Release_Number, int? Deployable_Id, string Script_Name, string Script_Text, string Active_Indicator, int? Script_Id)
        => new("DatabaseChangeScripts_CreateOrUpdateChangeScript", "@Script_Id", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number),
            Arg.Text("@Script_Name", Script_Name), Arg.Text("@Script_Text", Script_Text), Arg.YN("@Active_Indicator", Active_Indicator), Arg.Text("@Group_Name", null), Arg.Int("@Script_Id", Script_Id, System.Data.ParameterDirection.InputOutput), Arg.Int("@Deployable_Id", Deployable_Id));
    /// <summary>The older form's string flag ("Y"/"N") for whether inactive scripts are included.</summary>
    public static DatabaseChangeScripts_GetChangeScripts DatabaseChangeScripts_GetChangeScripts(int? Application_Id, string Release_Number, string IncludeInactive_Indicator, int? DatabaseChangeScript_Count)
        => new(Application_Id, Release_Number, IncludeInactive_Indicator == null ? null : (YNIndicator)IncludeInactive_Indicator, DatabaseChangeScript_Count);
    /// <summary>
    /// Environments are not kept per application in this schema, so the older call's application
    /// has no counterpart: every environment is returned.
    /// </summary>
    public static Environments_GetEnvironments Environments_GetEnvironments(int? Application_Id) => new();
    /// <summary>The older call without a build id: the release's next build (or the given number) is created.</summary>
    public static Builds_CreateBuild Builds_CreateBuild(int? Application_Id, string Release_Number, string PromoteBuild_Indicator, string StartExecution_Indicator, DateTime? ExecutionStart_Date, string Build_Number, string Variables_Xml, int? PromoteTo_Environment_Id, string Promotion_Comments_Text, string BuildImporter_Configuration)
        => new(Application_Id, Release_Number, PromoteBuild_Indicator, StartExecution_Indicator, ExecutionStart_Date, Build_Number, Variables_Xml, PromoteTo_Environment_Id, Promotion_Comments_Text, BuildImporter_Configuration, null);
    public static StoredProcedure Builds_CompletePromotion(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, string StatusOverriddenReason_Text)
        => new("Builds_CompletePromotion", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id),
            Arg.Text("@StatusOverriddenReason_Text", StatusOverriddenReason_Text));
    public static StoredProcedure Builds_PromoteBuild(int? Application_Id, string Release_Number, string Build_Number, string Comments_Text, DateTime? ExecutionStart_Date, string ForcePromotion_Indicator,
        string OverrideEnvironmentSequence_Indicator, int? PromoteTo_Environment_Id, string PromotionVariables_Xml, string ExecutionVariables_Xml)
        => new("Builds_PromoteBuild", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Text("@Comments_Text", Comments_Text),
            Arg.Date("@ExecutionStart_Date", ExecutionStart_Date), Arg.YN("@ForcePromotion_Indicator", ForcePromotion_Indicator), Arg.YN("@OverrideEnvironmentSequence_Indicator", OverrideEnvironmentSequence_Indicator),
            Arg.Int("@PromoteTo_Environment_Id", PromoteTo_Environment_Id), Arg.Text("@PromotionVariables_Xml", PromotionVariables_Xml), Arg.Text("@ExecutionVariables_Xml", ExecutionVariables_Xml));
    public static StoredProcedure Releases_CreateOrUpdateReleaseNote(int? Application_Id, string Release_Number, int? ReleaseNote_Sequence, string Build_Number, int? Promotion_Id, string Notes_Text)
        => new("Releases_CreateOrUpdateReleaseNote", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Int("@ReleaseNote_Sequence", ReleaseNote_Sequence),
            Arg.Text("@Build_Number", Build_Number), Arg.Int("@Promotion_Id", Promotion_Id), Arg.Text("@Notes_Text", Notes_Text));
    public static Plans_CreatePlanActionGroup Plans_CreatePlanActionGroup(int? Deployable_Id, int? Environment_Id, int? Application_Id, int? ActionGroup_Id, int? Server_Id, string Server_Variable_Name, string Active_Indicator,
        string ActionGroup_Name, string ActionGroup_Description, string Predicate_Configuration, int? PlanActionGroup_Sequence, int? Execution_Id)
        => new(Deployable_Id, Environment_Id, Application_Id, ActionGroup_Id, Server_Id, Server_Variable_Name, Active_Indicator, ActionGroup_Name, ActionGroup_Description, Predicate_Configuration, PlanActionGroup_Sequence, Execution_Id);
    public static Plans_CreateOrUpdateAction Plans_CreateOrUpdateAction(int? ActionGroup_Id, int? Action_Sequence, int? Server_Id, string Server_Variable_Name, string Action_Description, string ResumeNextOnFailure_Indicator,
        string Action_Configuration, string ActionType_Name, string Active_Indicator, int? Retry_Count, string LogFailureAsWarning_Indicator, int? Target_Server_Id, string Target_Server_Variable_Name, int? ExtensionConfiguration_Id)
        => new(ActionGroup_Id, Action_Sequence, Server_Id, Server_Variable_Name, Action_Description, ResumeNextOnFailure_Indicator, Action_Configuration, ActionType_Name, Active_Indicator, Retry_Count,
            LogFailureAsWarning_Indicator, Target_Server_Id, Target_Server_Variable_Name, ExtensionConfiguration_Id);
}
