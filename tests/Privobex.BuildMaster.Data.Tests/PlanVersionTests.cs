using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>Plan versions as the plan version pages list and compare them.</summary>
public sealed class PlanVersionTests
{
    [Fact]
    public void EachChangeOfAPlansBytesIsKeptAsItsNextVersion()
    {
        var suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        var planId = DB.Plans_CreatePlan(Plan_Name: "Versioned " + suffix, Application_Id: null, PlanType_Code: Domains.PlanTypes.Deployment, Plan_Bytes: [1]);
        DB.Plans_UpdatePlan(planId, "Versioned " + suffix, [2]);
        DB.Plans_UpdatePlan(planId, "Renamed " + suffix, null);

        var plan = DB.Plans_GetPlan(planId);
        Assert.Equal(2, plan.PlanVersion_Id);
        Assert.NotNull(plan.ModifiedOn_Date);
        Assert.Equal(new[] { 2, 1 }, new DB.Context(false).Plans_GetPlanVersions(planId, null).Select(v => v.PlanVersion_Id));
        Assert.Single(DB.Plans_GetPlanVersions(planId, 1));
        Assert.Equal(new byte[] { 1 }, DB.Plans_GetPlanVersion(planId, 1).Plan_Bytes);
        Assert.Contains(new DB.Context(false).Plans_GetAllPlans(null, null, true), p => p.Plan_Id == planId);
    }
}
