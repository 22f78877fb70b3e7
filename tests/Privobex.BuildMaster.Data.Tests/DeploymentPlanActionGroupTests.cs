using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The action groups of the older deployment plans, as the plan editor and the copy page move, link and copy them.</summary>
public sealed class DeploymentPlanActionGroupTests
{
    [Fact]
    public void ActionGroupIsLinkedAndCopiedIntoAnotherPlan()
    {
        var sourcePlanId = DB.Plans_CreateOrUpdateDeploymentPlan("Source");
        var targetPlanId = DB.Plans_CreateOrUpdateDeploymentPlan("Target");
        var groupId = DB.Plans_CreateDeploymentPlanActionGroup(sourcePlanId, null, "Deploy", null, null, null, Domains.YN.Yes, null, null, null, null, null);
        var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(groupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
        DB.Plans_CreateOrUpdateAction(actionGroupId, null, null, null, null, false, null, "First", true, null, false, null, null, null);
        DB.Plans_CreateOrUpdateAction(actionGroupId, null, null, null, null, false, null, "Second", true, null, false, null, null, null);
        DB.Plans_ResequenceAction(groupId, 2, 1);

        Util.Plans.LinkActionGroup(groupId.Value, targetPlanId);
        Util.Plans.CopyActionGroup(groupId.Value, targetPlanId);

        var target = DB.Plans_GetDeploymentPlan(targetPlanId);
        var groups = target.DeploymentPlanActionGroups_Extended;
        Assert.Equal([1, 2], groups.Select(g => g.DeploymentPlanActionGroup_Sequence));
        Assert.Equal(actionGroupId, groups[0].ActionGroup_Id);
        Assert.Equal(2, groups[0].DeploymentPlanActionGroup_Count);
        Assert.NotEqual(actionGroupId, groups[1].ActionGroup_Id);
        Assert.Equal(1, groups[1].DeploymentPlanActionGroup_Count);
        Assert.Equal("Deploy", groups[1].ActionGroup_Name);
        Assert.Equal(["Second", "First"], target.ActionGroupActions_Extended.Where(a => a.ActionGroup_Id == groups[1].ActionGroup_Id).OrderBy(a => a.Action_Sequence).Select(a => a.Short_Description));

        DB.Plans_DeleteDeploymentPlan(sourcePlanId);
        Assert.Equal(2, DB.Plans_GetDeploymentPlan(targetPlanId).ActionGroupActions_Extended.Count(a => a.ActionGroup_Id == actionGroupId));
    }

    [Fact]
    public void SharedActionGroupIsEditedForEveryPlanThatLinksIt()
    {
        var firstPlanId = DB.Plans_CreateOrUpdateDeploymentPlan("First");
        var secondPlanId = DB.Plans_CreateOrUpdateDeploymentPlan("Second");
        var groupId = DB.Plans_CreateDeploymentPlanActionGroup(firstPlanId, null, "Shared", null, null, null, Domains.YN.Yes, null, null, null, null, null);
        var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(groupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
        Util.Plans.LinkActionGroup(groupId.Value, secondPlanId);

        DB.Plans_UpdateActionGroup(actionGroupId, actionGroup_Name: "Renamed", actionGroup_Description: "Both plans", predicate_Configuration: "<Predicate/>", server_Id: null, server_Variable_Name: "Target");

        var data = DB.Plans_GetActionGroup(actionGroupId);
        var group = data.ActionGroups.Single();
        Assert.Equal(("Renamed", "Both plans", "<Predicate/>", "Target"), (group.ActionGroup_Name, group.ActionGroup_Description, group.Predicate_Configuration, group.Server_Variable_Name));
        Assert.Equal([firstPlanId.Value, secondPlanId.Value], data.ActionGroupUsage_Slim.Select(u => u.DeploymentPlan_Id));
        Assert.Equal("Renamed", DB.Plans_GetDeploymentPlan(secondPlanId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Name);
    }

    [Fact]
    public void ActionOnItsOwnVariableServerRunsThereWhenThePlanIsConverted()
    {
        var planId = DB.Plans_CreateOrUpdateDeploymentPlan("Converted");
        var groupId = DB.Plans_CreateDeploymentPlanActionGroup(planId, null, "Deploy", null, null, "BuildServer", Domains.YN.Yes, null, null, null, null, null);
        var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(groupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
        DB.Plans_CreateOrUpdateAction(actionGroupId, null, null, "Target", "Copies the files", false, "<config/>", "Copy", true, null, false, null, null, null);

        var group = Assert.IsType<Privobex.ExecutionEngine.SetContextStatement>(Assert.Single(PlanImporter.ImportPlan(planId!.Value).Statements));
        var action = Assert.IsType<Privobex.ExecutionEngine.SetContextStatement>(Assert.Single(group.Body.Statements));
        Assert.Equal(("BuildServer", "server", "Target"), (group.ContextValue, action.ContextType, action.ContextValue));
    }

    [Fact]
    public void ExportedPlanIsImportedIntoAnotherPlan()
    {
        var sourcePlanId = DB.Plans_CreateOrUpdateDeploymentPlan("Exported");
        var groupId = DB.Plans_CreateDeploymentPlanActionGroup(sourcePlanId, null, "Build", "Builds it", null, "BuildServer", Domains.YN.Yes, Domains.YN.Yes, null, null, null, null);
        var actionGroupId = DB.Plans_GetDeploymentPlanActionGroup(groupId).DeploymentPlanActionGroups_Extended.Single().ActionGroup_Id;
        DB.Plans_CreateOrUpdateAction(actionGroupId, null, null, "Target", "Copies the files", true, "<config/>", "Copy", false, 3, false, null, null, null);

        var xml = new MemoryStream();
        using (var writer = System.Xml.XmlWriter.Create(xml))
            Util.Plans.ExportToXml(sourcePlanId.Value, writer);
        var targetPlanId = DB.Plans_CreateOrUpdateDeploymentPlan("Imported");
        xml.Position = 0;
        Util.Plans.UploadUtil.ImportFromXml(targetPlanId.Value, xml);

        var target = DB.Plans_GetDeploymentPlan(targetPlanId);
        var group = target.DeploymentPlanActionGroups_Extended.Single();
        Assert.Equal(("Build", "Builds it", "BuildServer", true, true), (group.ActionGroup_Name, group.ActionGroup_Description, group.Server_Variable_Name, (bool)group.Active_Indicator, (bool)group.Parallel_Indicator));
        var action = target.ActionGroupActions_Extended.Single();
        Assert.Equal(("Copy", "Copies the files", "Target", "<config/>", 3, true, false), (action.Short_Description, action.Long_Description, action.Server_Variable_Name, action.Action_Configuration, action.Retry_Count, (bool)action.ResumeNextOnFailure_Indicator, (bool)action.Active_Indicator));

        Assert.Equal(Util.Plans.ValidationLevel.Error, Util.Plans.UploadUtil.ValidateXml(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<Other/>"))).Single().Level);
    }
}
