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
}
