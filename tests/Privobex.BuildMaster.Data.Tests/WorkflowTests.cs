using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Workflows as the older application and global workflow pages create, order and share them.</summary>
public sealed class WorkflowTests
{
    private static string NewName() => "wf-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void WorkflowStepsAndApprovalsAreSavedAndReadBack()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var integration = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var production = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());

        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, integration).ExecuteNonQuery();
        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, production).ExecuteNonQuery();
        StoredProcs.Workflows_MoveWorkflowStep(workflowId, 2, 1).ExecuteNonQuery();

        var workflow = StoredProcs.Workflows_GetWorkflow(workflowId).Execute();
        Assert.Equal("Standard", workflow.Workflows_Extended.Single().Workflow_Name);
        Assert.Equal([production.Value, integration.Value], workflow.WorkflowSteps_Extended.Select(s => s.Environment_Id));
        Assert.Equal(integration, workflow.WorkflowSteps_Extended[0].Next_Environment_Id);
        Assert.Contains(StoredProcs.Workflows_GetWorkflows(appId, "Y").Execute(), w => w.Workflow_Id == workflowId);

        var add = StoredProcs.Workflows_AddOrRemoveApproval(workflowId, production, null, "Admin", "sign-off", "U", null, null, "A", null);
        add.ExecuteNonQuery();
        Assert.Equal("N", add.AlreadyExists_Indicator);
        var again = StoredProcs.Workflows_AddOrRemoveApproval(workflowId, production, null, "Admin", null, "U", null, null, "A", null);
        again.ExecuteNonQuery();
        Assert.Equal("Y", again.AlreadyExists_Indicator);
        var approvals = StoredProcs.Workflows_GetPromotionApprovalRequirements(workflowId, production).ExecuteDataTable();
        Assert.Equal("Admin", approvals.Rows.Cast<System.Data.DataRow>().Single()["User_Name"]);

        StoredProcs.Workflows_MakeGlobal(workflowId).Execute();
        var global = StoredProcs.Workflows_GetGlobalWorkflows("N").Execute();
        Assert.Contains(global.Workflows_Extended, w => w.Workflow_Id == workflowId);
        Assert.Equal(2, global.WorkflowSteps_Extended.Count(s => s.Workflow_Id == workflowId));
        Assert.Contains(StoredProcs.Workflows_GetWorkflows(appId, "Y").Execute(), w => w.Workflow_Id == workflowId);

        StoredProcs.Workflows_DeleteApplicationWorkflow(appId, workflowId).Execute();
        Assert.DoesNotContain(StoredProcs.Workflows_GetWorkflows(appId, "Y").Execute(), w => w.Workflow_Id == workflowId);
    }

    [Fact]
    public void PromotionRequirementStateIsSavedAndReadBackForItsBuild()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());

        StoredProcs.PromotionRequirements_SetPromotionRequirementStatus(appId, "1.0", "1", environmentId, 1, Domains.PromotionRequirementStatus.InProgress, "half done", "<State />").Execute();
        StoredProcs.PromotionRequirements_SetPromotionRequirementStatus(appId, "1.0", "1", environmentId, 1, Domains.PromotionRequirementStatus.InProgress, "done", "<State Done=\"True\" />").Execute();

        var status = Assert.Single(StoredProcs.PromotionRequirements_GetPromotionRequirementStatus(appId, "1.0", "1", environmentId, 1).Execute());
        Assert.Equal(("I", "done", "<State Done=\"True\" />"), (status.PromotionRequirementStatus_Code, status.PromotionRequirementStatus_Text, status.PromotionRequirementState_Configuration));
        Assert.Empty(StoredProcs.PromotionRequirements_GetPromotionRequirementStatus(appId, "1.0", "2", environmentId, 1).Execute());
    }

    [Fact]
    public void StepPromotionRequirementsAreAddedLastUpdatedAtTheirSequenceAndReadBack()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var integration = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var production = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, integration).ExecuteNonQuery();
        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, production).ExecuteNonQuery();

        StoredProcs.PromotionRequirements_CreateOrUpdatePromotionRequirement(workflowId, production, null, "Unit Tests", "tests pass", "<A />").Execute();
        StoredProcs.PromotionRequirements_CreateOrUpdatePromotionRequirement(workflowId, production, null, "Time", "after 5", "<B />").Execute();
        StoredProcs.PromotionRequirements_CreateOrUpdatePromotionRequirement(workflowId, production, 1, "Unit Tests", "all tests pass", "<A Strict=\"True\" />").Execute();

        var requirements = StoredProcs.PromotionRequirements_GetPromotionRequirements(workflowId, production).Execute();
        Assert.Equal([(1, "all tests pass", "<A Strict=\"True\" />"), (2, "after 5", "<B />")],
            requirements.Select(r => (r.PromotionRequirement_Sequence, r.PromotionRequirement_Description, r.PromotionRequirement_Configuration)));
        Assert.Equal("<B />", StoredProcs.PromotionRequirements_GetPromotionRequirement(workflowId, production, 2).Execute().PromotionRequirement_Configuration);

        var step = StoredProcs.Workflows_GetWorkflowStep(workflowId, production).ExecuteDataRow();
        Assert.Equal((integration.Value, 1), ((int)step["Previous_Environment_Id"], (int)step["Previous_Step_Sequence"]));
    }

    [Fact]
    public void ExtensionRequirementsByIdAreCreatedUpdatedAndReadBack()
    {
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());

        var requirementId = StoredProcs.Promotions_CreateOrUpdateExtensionRequirement(environmentId, null, "tests pass", "Ext.UnitTests,Ext", "<A />", null).Execute();
        StoredProcs.Promotions_CreateOrUpdateExtensionRequirement(environmentId, null, "all tests pass", "Ext.UnitTests,Ext", "<A Strict=\"True\" />", requirementId).Execute();

        var requirement = Assert.Single(StoredProcs.Promotions_GetRequirements(environmentId, null).Execute());
        Assert.Equal((requirementId.Value, "Ext.UnitTests,Ext", "all tests pass", "<A Strict=\"True\" />"),
            (requirement.Requirement_Id, requirement.RequirementType_Code, requirement.Requirement_Description, requirement.Requirement_Configuration));
    }
}
