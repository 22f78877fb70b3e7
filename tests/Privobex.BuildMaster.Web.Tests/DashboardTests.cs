using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Extensibility.Gadgets.Application;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Xunit;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>The older dashboards: the gadgets saved on a dashboard, drawn by the dashboard host.</summary>
    public class DashboardTests
    {
        private sealed class HostPage : Page, IClientResourceHost
        {
            private readonly ClientResourceManager resources = new ClientResourceManager();
            private readonly Control control;

            public HostPage(Control control) => this.control = control;

            public void IncludeClientResource(IClientResource resource) => this.resources.IncludeClientResource(resource);

            protected override void OnInit(System.EventArgs e)
            {
                var form = new HtmlForm { ID = "form" };
                this.Controls.Add(form);
                form.Controls.Add(this.control);
                base.OnInit(e);
            }
        }

        [Fact]
        public void DashboardHost_DrawsEachSavedGadgetInItsZoneAndABrokenOneAsAnError()
        {
            var appId = DB.Applications_CreateApplication("dash-" + System.Guid.NewGuid().ToString("N").Substring(0, 10));
            var dashboardId = StoredProcs.Dashboards_GetDashboard(appId, Domains.DashboardScopes.Application).Execute().Single().Dashboard_Id;
            var gadget = new RecentActivityGadget { EventsCount = 3 };
            StoredProcs.Dashboards_CreateOrUpdateGadget(null, dashboardId, 2, null, "Recent Activity", gadget.ToString(), Persistence.SerializeToPersistedObjectXml(gadget)).ExecuteNonQuery();
            StoredProcs.Dashboards_CreateOrUpdateGadget(null, dashboardId, 4, null, "Broken", null, "<NotAGadget />").ExecuteNonQuery();

            var html = PageHost.Get(new HostPage(new DashboardHost(dashboardId, new GadgetContext(appId))));

            var zone2 = html.Substring(html.IndexOf("dashboard-zone-2"), html.IndexOf("dashboard-zone-3") - html.IndexOf("dashboard-zone-2"));
            Assert.Contains("Latest 3 BuildMaster Events", zone2);
            Assert.Contains("No events have occurred for this application.", zone2);
            Assert.Contains("Error Displaying Broken Gadget", html.Substring(html.IndexOf("dashboard-zone-4")));

            var gadgetId = StoredProcs.Dashboards_GetGadgets(dashboardId).Execute().First().Gadget_Id;
            var editing = PageHost.Get(new HostPage(new DashboardHost(dashboardId, new GadgetContext(appId), true)));
            Assert.Contains("EditGadget.aspx?gadgetId=" + gadgetId + "&amp;zone=2&amp;dashboardId=" + dashboardId, editing);
            Assert.Contains("AddGadget.aspx?zone=1&amp;dashboardId=" + dashboardId, editing);
        }

        [Fact]
        public void GadgetList_OffersTheGadgetsOfItsScope()
        {
            var html = PageHost.Get(new HostPage(new Privobex.BuildMaster.Web.Controls.GadgetList(GadgetScope.Application)), "/test.aspx?zone=2&dashboardId=7");
            Assert.Contains("Recent Activity", html);
            Assert.Contains("zone=2&amp;dashboardId=7", html);
            Assert.DoesNotContain("Build Variables", html);
        }
    }
}
