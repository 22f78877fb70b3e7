using System.Data;
using Privobex.Data;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>
/// The older pages' calls that run procedures by name (550_procs_*.sql): a plan's OtterScript, an application's
/// workflow steps, a build's approvals, reports and actions in progress, a configuration file reactivated, the
/// change script execution history and environments reordered.
/// </summary>
public sealed class OlderProcedureTests
{
    private static string NewName() => "old-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    private static int CreateWorkflow(int? appId, params int?[] environmentIds)
    {
        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute().Value;
        foreach (var environmentId in environmentIds)
            StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, environmentId).ExecuteNonQuery();
        return workflowId;
    }

    [Fact]
    public void OtterScriptIsSavedAndClearedForTheLegacyPlan()
    {
        var planId = StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, NewName(), null, null, null).Execute();

        DB.Plans_SetOtterScript(planId, [1, 2, 3]);
        Assert.Equal(new byte[] { 1, 2, 3 }, StoredProcs.Plans_GetDeploymentPlan(planId).Execute().DeploymentPlans.Single().OtterScript_Bytes);

        StoredProcs.Plans_SetOtterScript(planId, null).Execute();
        Assert.Null(StoredProcs.Plans_GetDeploymentPlan(planId).Execute().DeploymentPlans.Single().OtterScript_Bytes);
    }

    [Fact]
    public void WorkflowStepsOfAnApplicationComeWithTheirPlans()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var planId = StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, "Deploy", null, appId, null).Execute();
        var workflowId = StoredProcs.Workflows_CreateOrUpdateWorkflow(null, appId, "Standard", YNIndicator.Yes, null, null, null, null, null, null, null).Execute();
        StoredProcs.Workflows_CreateOrUpdateWorkflowStep(workflowId, environmentId, planId).ExecuteNonQuery();

        var step = Assert.Single(StoredProcs.Applications_GetWorkflowSteps(appId, YNIndicator.No).Execute().ApplicationDeploymentPlans);
        Assert.Equal((planId.Value, "Deploy", environmentId, workflowId, 1), (step.DeploymentPlan_Id, step.DeploymentPlan_Name, step.Environment_Id, step.Workflow_Id, step.Workflow_Step_Sequence));
    }

    [Fact]
    public void ApprovalOfTheReleaseWorkflowStepIsGivenOnceByAUserAllowedToGiveIt()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var workflowId = CreateWorkflow(appId, environmentId);
        StoredProcs.Workflows_AddOrRemoveApproval(workflowId, environmentId, null, "Testers", "tested", "G", null, null, "A", null).ExecuteNonQuery();
        StoredProcs.Releases_CreateOrUpdateRelease(appId, "1.0", workflowId, null, null, null, null).ExecuteNonQuery();
        StoredProcs.Builds_CreateBuild(appId, "1.0", "N", "N", null, "1", null, null, null, null).Execute();

        Assert.Equal(0, StoredProcs.Builds_GetPromotionRequiredApprovalsByUser(appId, "1.0", "1", environmentId, "alice", "Developers").ExecuteDataTable().Rows.Count);
        var pending = StoredProcs.Builds_GetPromotionRequiredApprovalsByUser(appId, "1.0", "1", environmentId, "alice", "Developers\nTesters").ExecuteDataTable().Rows.Cast<DataRow>().Single();
        Assert.Equal(("tested", DBNull.Value), (pending["Approval_Description"], pending["Approval_Id"]));

        StoredProcs.Builds_AddApproval(appId, "1.0", "1", environmentId, (int)pending["Approval_Sequence"], "alice", "Testers", "looks good").ExecuteNonQuery();
        StoredProcs.Builds_AddApproval(appId, "1.0", "1", environmentId, (int)pending["Approval_Sequence"], "bob", "Testers", "again").ExecuteNonQuery();

        var given = StoredProcs.Builds_GetPromotionRequiredApprovalsByUser(appId, "1.0", "1", environmentId, "bob", "Testers").ExecuteDataTable().Rows.Cast<DataRow>().Single();
        Assert.IsType<int>(given["Approval_Id"]);
        Assert.Equal(("alice", "looks good"), (given["Approved_User_Name"], given["Approval_Comments_Text"]));
    }

    [Fact]
    public void ExecutionReportsAndActionsInProgressAreListedForTheBuild()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var workflowId = CreateWorkflow(appId, environmentId);
        StoredProcs.Releases_CreateOrUpdateRelease(appId, "1.0", workflowId, null, null, null, null).ExecuteNonQuery();
        var build = StoredProcs.Builds_CreateBuild(appId, "1.0", "N", "N", null, "1", null, null, null, null);
        build.Execute();
        StoredProcs.Builds_PromoteBuild(appId, "1.0", "1", null, null, "N", null, environmentId, null, null).Execute();
        var promotion = Assert.Single(StoredProcs.Builds_GetPromotions(build.Build_Id).Execute());
        var executionId = StoredProcs.Builds_InitiateBuildExecution(promotion.Promotion_Id, "Deploy", null, promotion.PipelineStage_Name, null, null, null).Execute();
        var group = StoredProcs.Plans_CreatePlanActionGroup(null, environmentId, appId, null, null, null, "Y", "Deploy files", null, null, null, null);
        group.ExecuteNonQuery();
        StoredProcs.Plans_CreateOrUpdateAction(group.ActionGroup_Id, null, null, null, "Copy files", "N", "<Action />", "Copy", "Y", 0, "N", null, null, null).ExecuteNonQuery();

        var action = StoredProcs.Plans_GetActionsInProgress(appId, "1.0", "1").ExecuteDataTable().Rows.Cast<DataRow>().Single();
        Assert.Equal((executionId, environmentId, "Deploy files", "Copy files", "Executing"),
            ((int?)action["Execution_Id"], (int?)action["Environment_Id"], action["ActionGroup_Name"], action["Action_Description"], action["ExecutionStatus_Name"]));

        Assert.Equal(0, StoredProcs.BuildOutputs_GetOutputs(executionId).ExecuteDataTable().Rows.Count);
    }

    [Fact]
    public void InactiveConfigurationFileIsReactivated()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var fileId = DB.ConfigurationFiles_CreateConfigurationFile(appId, "web.config", "web", null);
        DB.ConfigurationFiles_UpdateConfigurationFile(fileId, YNIndicator.No, "web", "web.config", null);

        StoredProcs.ConfigurationFiles_ReactivateConfigurationFile(fileId).ExecuteNonQuery();

        Assert.Equal(YNIndicator.Yes, StoredProcs.ConfigurationFiles_GetConfigurationFile(fileId).Execute().ConfigurationFiles_Extended.Single().Active_Indicator);
    }

    [Fact]
    public void ChangeScriptExecutionHistoryIsFilteredByReleaseAndEnvironment()
    {
        var appId = DB.Applications_CreateApplication(NewName());
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        StoredProcs.Releases_CreateOrUpdateRelease(appId, "1.0", null, null, null, null, null).ExecuteNonQuery();
        StoredProcs.Releases_CreateOrUpdateRelease(appId, "1.1", null, null, null, null, null).ExecuteNonQuery();
        var script10 = StoredProcs.DatabaseChangeScripts_CreateNewChangeScript(appId, "1.0", null, "CreateTables", "CREATE TABLE T (A INT)", "Y", null).Execute();
        var script11 = StoredProcs.DatabaseChangeScripts_CreateNewChangeScript(appId, "1.1", null, "AddColumn", "ALTER TABLE T ADD B INT", "Y", null).Execute();
        var connectionId = DB.DatabaseConnections_CreateOrUpdateConnection(NewName(), null, null, null, appId, environmentId, YNIndicator.No);
        var executionId = DB.DatabaseChangeScripts_CreateExecution(connectionId, $"{script10},{script11}");

        var all = StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecutions(null, appId, "N", null, null, null, environmentId).Execute();
        Assert.Equal([script10.Value, script11.Value], all.Select(x => x.Script_Id).OrderBy(i => i));
        var ofRelease = Assert.Single(StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecutions(null, appId, "N", "1.1", null, null, null).Execute());
        Assert.Equal((executionId, "AddColumn"), (ofRelease.Execution_Id, ofRelease.Script_Name));
        Assert.Empty(StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecutions(null, appId, "N", null, null, null, -1).Execute());
    }

    [Fact]
    public void SwappedEnvironmentsTradeTheirPlacesInTheList()
    {
        var first = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());
        var second = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: NewName());

        StoredProcs.Environments_ResequenceEnvironment(second, first).ExecuteNonQuery();

        var order = StoredProcs.Environments_GetEnvironments().Execute().Select(e => e.Environment_Id).Where(id => id == first || id == second);
        Assert.Equal([second.Value, first.Value], order);
    }
}
