/*
 * Shows the application's build-scoped dashboard inside the application master page, with a link
 * back to the build page. The release and build numbers from the query string feed both the gadget
 * context and that link, and the page stops with an exception when no build dashboard exists.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds.Dashboard
{
    [Tag("gadgets")]
    public sealed class Edit : Privobex.BuildMaster.Web.Controls.LegacyPageBase
    {
        public Edit()
        {
            // Set in the constructor so the master page is in place before ASP.NET stops accepting
            // MasterPageFile changes.
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
        }

        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTasks.BuildMaster_Gadgets_Build }; } }

        /// <summary>
        /// Null when the key is absent; the link then carries an empty value, such as
        /// "releaseNumber=".
        /// </summary>
        private string ReleaseNumber { get { return Request.QueryString["releaseNumber"]; } }
        private string BuildNumber { get { return Request.QueryString["buildNumber"]; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Only the first returned row is used; any further rows are ignored.
            var dashboardRow = StoredProcs.Dashboards_GetDashboard(ApplicationId, DashboardScopes.Build).ExecuteDataTable().AsStrongTyped<Dashboards>().FirstOrDefault();

            // No build dashboard is configured for this application, so there is nothing to host.
            if (dashboardRow == null) { throw new InvalidOperationException(); }
            
            var context = new GadgetContext(this.ApplicationId, this.ReleaseNumber, this.BuildNumber);
            
            this.MainContent.Add(
                new Privobex.BuildMaster.Web.Controls.Extensions.DashboardHost(dashboardRow.Dashboard_Id, context, true),
                new HyperLinkButton { Text = "Return to Dashboard", NavigateUrl = WUtil.RoutedUrl<Build>("releaseNumber=" + ReleaseNumber, "buildNumber=" + BuildNumber) }
            );
        }
    }
}
