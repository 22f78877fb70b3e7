using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>The older dashboards: gadgets added and edited as the gadget editor host saves them, read as the dashboard host reads them.</summary>
public sealed class DashboardTests
{
    [Fact]
    public void GadgetsAddedToADashboardAreReadBackInOrderAndEdited()
    {
        var appId = DB.Applications_CreateApplication("dash-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        var dashboardId = StoredProcs.Dashboards_GetDashboard(appId, Domains.DashboardScopes.Application).Execute().Single().Dashboard_Id;
        Assert.Equal(dashboardId, StoredProcs.Dashboards_GetDashboard(appId, Domains.DashboardScopes.Application).Execute().Single().Dashboard_Id);
        Assert.NotEqual(dashboardId, StoredProcs.Dashboards_GetDashboard(appId, Domains.DashboardScopes.Release).Execute().Single().Dashboard_Id);

        StoredProcs.Dashboards_CreateOrUpdateGadget(null, dashboardId, 2, null, "Latest Builds", "first", "<A />").ExecuteNonQuery();
        StoredProcs.Dashboards_CreateOrUpdateGadget(null, dashboardId, 2, null, "Recent Activity", "second", "<B />").ExecuteNonQuery();
        var gadgets = StoredProcs.Dashboards_GetGadgets(dashboardId).Execute();
        Assert.Equal(["Latest Builds", "Recent Activity"], gadgets.Select(g => g.DashboardGadget_Name));
        Assert.Equal([1, 2], gadgets.Select(g => g.Display_Sequence));

        var row = StoredProcs.Dashboards_GetGadget(gadgets[0].Gadget_Id).ExecuteDataRow();
        Assert.Equal("<A />", row["DashboardGadget_Configuration"].ToString());
        StoredProcs.Dashboards_CreateOrUpdateGadget((int?)row["Gadget_Id"], dashboardId, 3, (int?)row["Display_Sequence"], "Latest Builds", "edited", "<C />").ExecuteNonQuery();

        var edited = StoredProcs.Dashboards_GetGadgets(dashboardId).Execute().Single(g => g.Gadget_Id == gadgets[0].Gadget_Id);
        Assert.Equal((3, "<C />"), (edited.Dashboard_Zone, edited.DashboardGadget_Configuration));
        Assert.Equal(appId, edited.Application_Id);
    }
}
