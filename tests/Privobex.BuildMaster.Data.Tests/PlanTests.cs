using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Plans as the plan pages create, rename and move between environments.</summary>
public sealed class PlanTests
{
    [Fact]
    public void CreatedPlanIsRenamedAndKeepsItsEnvironment()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var environmentId = DB.Environments_CreateOrUpdateEnvironment(Environment_Name: "plans-" + suffix);
        var planId = DB.Plans_CreatePlan(Plan_Name: "Deploy " + suffix, Application_Id: null, PlanType_Code: Domains.PlanTypes.Module, Plan_Bytes: [1, 2, 3]);
        Assert.NotNull(planId);

        DB.Plans_UpdatePlan(planId, "Deploy " + suffix, null, environmentId);
        DB.Plans_UpdatePlan(planId, "Renamed " + suffix, null);

        var plan = DB.Plans_GetPlan(planId);
        Assert.Equal("Renamed " + suffix, plan.Plan_Name);
        Assert.Equal(Domains.PlanTypes.Module, plan.PlanType_Code);
        Assert.Equal(new byte[] { 1, 2, 3 }, plan.Plan_Bytes);
        Assert.Equal(environmentId, plan.Environment_Id);

        DB.Plans_UpdatePlan(planId, "Renamed " + suffix, null, null);
        Assert.Null(DB.Plans_GetPlan(planId).Environment_Id);
        Assert.Null(DB.Plans_GetPlan(-1));
    }
}
