using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The oldest action group pages' action groups, placed in an application's environments, linked, overridden and deleted.</summary>
public sealed class PlanActionGroupTests
{
    [Fact]
    public void ActionGroupIsCreatedLinkedOverriddenAndDeleted()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var appId = DB.Applications_CreateApplication("oldplans-" + suffix);
        var testId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: "oldplans-test-" + suffix);
        var prodId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: "oldplans-prod-" + suffix);
        var deployableId = StoredProcs.Applications_CreateOrUpdateDeployable(null, appId, "Web", Domains.DeployableTypes.Other).Execute();

        var create = StoredProcs.Plans_CreatePlanActionGroup(null, null, null, deployableId, testId, appId, null, null, null, Domains.YN.Yes, "Deploy", "Copies the site", null, null);
        create.ExecuteNonQuery();
        StoredProcs.Plans_CreateOrUpdateAction(create.ActionGroup_Id, null, null, null, "Copy files", Domains.YN.No, "<config/>", "Copy", Domains.YN.Yes, null, Domains.YN.No, null, null, null).ExecuteNonQuery();
        StoredProcs.Plans_CreatePlanActionGroup(null, create.ActionGroup_Id, null, null, prodId, appId, null, null, Domains.YN.No, null, null, null, null, null).ExecuteNonQuery();

        var placements = StoredProcs.Plans_GetPlansInApplications(appId, null, null).Execute();
        Assert.Equal([testId.Value, prodId.Value], placements.Select(p => p.Environment_Id));
        Assert.All(placements, p => Assert.Equal(("Deploy", "Copy files", true), (p.ActionGroup_Name, p.Action_Description, p.Shared_Indicator)));
        var testPlacement = placements.Single(p => p.Environment_Id == testId).PlanActionGroup_Id;
        var prodPlacement = placements.Single(p => p.Environment_Id == prodId).PlanActionGroup_Id;

        StoredProcs.Plans_UpdatePlanActionGroup(prodPlacement, Domains.YN.Yes, Domains.YN.No, "Deploy to production", null, null, null, null, deployableId).ExecuteNonQuery();
        StoredProcs.Plans_UpdateActionGroup(create.ActionGroup_Id, Domains.YN.Yes, "Deploy site", "Copies the site", null, null).ExecuteNonQuery();

        var prod = StoredProcs.Plans_GetPlanActionGroup(prodPlacement).ExecuteDataSet("PlanActionGroups_Extended", "PlanActions_Extended");
        var row = prod.Tables["PlanActionGroups_Extended"].Rows[0];
        Assert.Equal(("Deploy to production", "N", "Y", "Deploy site", 2, 1, prodId.Value, "Web"),
            ((string)row["ActionGroup_Name"], (string)row["Active_Indicator"], (string)row["OverridesReferenced_Indicator"], (string)row["Plan_ActionGroup_Name"],
             (int)row["Plan_ActionGroup_Count"], (int)row["Action_Count"], (int)row["Environment_Id"], (string)row["Deployable_Name"]));
        Assert.Equal("Copy files", prod.Tables["PlanActions_Extended"].Rows[0]["Action_Description"]);
        Assert.Equal("Deploy site", StoredProcs.Plans_GetPlanActionGroup(testPlacement).ExecuteDataRow()["ActionGroup_Name"]);

        StoredProcs.Plans_ChangeActionGroupEnvironment(testPlacement, prodId).ExecuteNonQuery();
        Assert.Equal([prodPlacement, testPlacement], StoredProcs.Plans_GetPlansInApplications(appId, prodId, null).Execute().Select(p => p.PlanActionGroup_Id));

        StoredProcs.Plans_DeletePlanActionGroup(testPlacement).ExecuteNonQuery();
        Assert.Equal(1, (int)StoredProcs.Plans_GetPlanActionGroup(prodPlacement).ExecuteDataRow()["Plan_ActionGroup_Count"]);
        StoredProcs.Plans_DeleteAction(prodPlacement, 1).ExecuteNonQuery();
        StoredProcs.Plans_DeletePlanActionGroup(prodPlacement).ExecuteNonQuery();
        Assert.Empty(StoredProcs.Plans_GetPlansInApplications(appId, null, null).Execute());
    }
}
