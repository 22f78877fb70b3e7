/*
 * Shows the dashboard for one release of the current application and requires the
 * Application_ViewRelease task. It first loads the release row, which supplies the title, and then
 * finds the application's release-scope dashboard and hosts it with an application and release
 * context. An Edit Dashboard link to Dashboard.Edit is added, but it is shown only when dashboard
 * editing is turned on in WebConfig.
 */
using System;
using System.Linq;
using System.Data;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Applications.Releases.Dashboard;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases
{
    public sealed class Release2 : ReleasePageBase
    {
        /// <summary>
        /// Stays null until CreateChildControls loads it, so ReleaseName can be read only after
        /// that point.
        /// </summary>
        private DataRow release;

        private string ReleaseName
        {
            // The "as" cast turns a database null into a C# null instead of throwing.
            get { return this.release["Release_Name"] as string; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this.release = StoredProcs.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).ExecuteDataRow();
            // A release number that does not match any release of the application ends the request
            // with this exception.
            if (this.release == null)
                throw new InvalidOperationException("Build not found.");

            // For example, application "Web" with release number "1.2" gives the title "Web 1.2".
            // The same title is reused as the page heading.
            this.Title = string.Format("{0} {1}", this.release["Application_Name"], this.release["Release_Number"]);

            var dashboard = StoredProcs
                .Dashboards_GetDashboard(this.ApplicationId, DashboardScopes.Release)
                .ExecuteDataTable()
                .AsStrongTyped<Data.Tables.Dashboards>()
                .FirstOrDefault();

            if (dashboard == null)
                throw new InvalidOperationException();

            var context = new GadgetContext(this.ApplicationId, this.ReleaseNumber);

            // The empty paragraph adds space between the dashboard and the edit link.
            this.MainContent.Add(
                new PageHeading { Title = this.Title },
                new DashboardHost(dashboard.Dashboard_Id, context, false),
                new HtmlGenericControl("p"),
                new HyperLinkButton
                {
                    Text = "Edit Dashboard",
                    NavigateUrl = WUtil.RoutedUrl<Dashboard.Edit>("releaseNumber=" + this.ReleaseNumber),
                    Visible = WebConfig.DashboardEditingEnabled
                }
            );
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTasks.Application_ViewRelease }; }
        }
    }
}
