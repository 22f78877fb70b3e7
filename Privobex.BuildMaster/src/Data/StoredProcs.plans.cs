using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the workflow and plan pages, with the parameter names those pages pass.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>The workflow's name, activity, promotion sequence, color and local changes; the other flags keep the procedure's defaults.</summary>
    public static ScalarProcedure<int?> Workflows_CreateOrUpdateWorkflow(int? workflowId, int? applicationId, string workflowName, YNIndicator active, YNIndicator allowOutOfSequencePromotions, string colorCode, YNIndicator global)
        => Workflows_CreateOrUpdateWorkflow(workflowId, applicationId, workflowName, (string)active, null, null, (string)allowOutOfSequencePromotions, null, colorCode, null, (string)global);

    /// <summary>Creates (with no requirement id) or updates an approval requirement of a workflow step; the new id comes back in Requirement_Id.</summary>
    public static ScalarProcedure<int?> Promotions_CreateOrUpdateRequirement(int? promotionId, string requirementDescription, int? workflowId, string requiredInGroupName, int? requiredInGroupUsers, string requirementTypeName, int? requirementId)
        => new("Promotions_CreateOrUpdateRequirement", "@Requirement_Id", Arg.Int("@Environment_Id", promotionId), Arg.Text("@Requirement_Description", requirementDescription),
            Arg.Int("@Workflow_Id", workflowId), Arg.Text("@RequiredInGroup_Name", requiredInGroupName), Arg.Int("@RequiredInGroup_Count", requiredInGroupUsers),
            Arg.Text("@RequirementType_Name", requirementTypeName), Arg.Int("@Requirement_Id", requirementId, System.Data.ParameterDirection.InputOutput));

    public static Applications_GetWorkflowSteps Applications_GetWorkflowSteps(int? Application_Id, YNIndicator IncludeInactive_Indicator) => new(Application_Id, IncludeInactive_Indicator);

    public static Workflows_AddOrRemoveApproval Workflows_AddOrRemoveApproval(int? Workflow_Id, int? Environment_Id, int? Approval_Sequence, string Principal_Name, string Approval_Description,
        string PrincipalType_Code, string OrGroup_Indicator, int? RequiredInGroup_Count, string Action_Code, string AlreadyExists_Indicator)
        => new(Workflow_Id, Environment_Id, Approval_Sequence, Principal_Name, Approval_Description, PrincipalType_Code, OrGroup_Indicator, RequiredInGroup_Count, Action_Code, AlreadyExists_Indicator);

    public static StoredProcedure<Tables.Plans_Extended> Plans_GetPlans(int? Application_Id, string PlanType_Code)
        => new("Plans_GetPlans", Arg.Int("@Application_Id", Application_Id), Arg.Code("@PlanType_Code", PlanType_Code));
    public static StoredProcedure<Tables.Plans_MostCommonActions> Plans_GetMostCommonActions(int? Action_Count) => new("Plans_GetMostCommonActions", Arg.Int("@Action_Count", Action_Count));

    /// <summary>Moves the action at Action_Sequence of one action group to New_Action_Sequence of another.</summary>
    public static StoredProcedure Plans_ChangeActionGroup(int? actionGroupId, int? actionSequence, int? newActionGroupId, int? newActionSequence)
        => new("Plans_ChangeActionGroup", Arg.Int("@PlanActionGroup_Id", actionGroupId), Arg.Int("@Action_Sequence", actionSequence),
            Arg.Int("@New_PlanActionGroup_Id", newActionGroupId), Arg.Int("@New_Action_Sequence", newActionSequence));
    public static StoredProcedure Plans_ChangeActionGroupDeploymentPlan(int? PlanActionGroup_Id, int? DeploymentPlan_Id)
        => new("Plans_ChangeActionGroupDeploymentPlan", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id));
    public static StoredProcedure Plans_DeleteDeploymentPlan(int? DeploymentPlan_Id) => new("Plans_DeleteDeploymentPlan", Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id));
    public static ScalarProcedure<int?> Plans_CreateDeploymentPlanActionGroup(int? DeploymentPlan_Id, int? ActionGroup_Id, string ActionGroup_Name, string ActionGroup_Description, int? Server_Id,
        string Server_Variable_Name, string Active_Indicator, string Parallel_Indicator, string Iterate_Servers_Indicator, string Iterate_Deployables_Indicator, string Predicate_Configuration,
        int? DeploymentPlanActionGroup_Id)
        => new("Plans_CreateDeploymentPlanActionGroup", "@DeploymentPlanActionGroup_Id", Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id), Arg.Int("@ActionGroup_Id", ActionGroup_Id),
            Arg.Text("@ActionGroup_Name", ActionGroup_Name), Arg.Text("@ActionGroup_Description", ActionGroup_Description), Arg.Int("@Server_Id", Server_Id),
            Arg.Text("@Server_Variable_Name", Server_Variable_Name), Arg.YN("@Active_Indicator", Active_Indicator), Arg.YN("@Parallel_Indicator", Parallel_Indicator),
            Arg.YN("@Iterate_Servers_Indicator", Iterate_Servers_Indicator), Arg.YN("@Iterate_Deployables_Indicator", Iterate_Deployables_Indicator),
            Arg.Text("@Predicate_Configuration", Predicate_Configuration), Arg.Int("@DeploymentPlanActionGroup_Id", DeploymentPlanActionGroup_Id, System.Data.ParameterDirection.InputOutput));

    /// <summary>Creates (with no id) or updates a deployment plan, of an application when given; the id comes back in DeploymentPlan_Id.</summary>
    public static ScalarProcedure<int?> Plans_CreateOrUpdateDeploymentPlan(int? DeploymentPlan_Id, string DeploymentPlan_Name, byte[] OtterScript_Bytes, int? Application_Id, YNIndicator? AllowLocalChanges_Indicator,
        int? Environment_Id = null)
        => new("Plans_CreateOrUpdateDeploymentPlan", "@DeploymentPlan_Id", Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id, System.Data.ParameterDirection.InputOutput), Arg.Text("@DeploymentPlan_Name", DeploymentPlan_Name),
            Arg.Bytes("@OtterScript_Bytes", OtterScript_Bytes), Arg.Int("@Application_Id", Application_Id), Arg.YN("@AllowLocalChanges_Indicator", AllowLocalChanges_Indicator), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure<Tables.Deployables> Applications_FindDeployables(string Search_Text, int? Deployable_Count)
        => new("Applications_FindDeployables", Arg.Text("@Search_Text", Search_Text), Arg.Int("@Deployable_Count", Deployable_Count));
}
