/*
 * Shows the release dashboard of the current application with its gadgets hosted in editing form,
 * and gives a link back to the release page for the same release number. The page requires
 * Application_Manage. It reads the dashboard the same way as Release2, but passes true instead of
 * false as the last DashboardHost argument.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Releases.Dashboard
{
    [Tag("gadgets")]
    [Tag("releases")]
    public sealed class Edit : LegacyPageBase
    {
        public Edit()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTasks.Application_Manage }; }
        }

        /// <summary>
        /// This is null when the query string has no releaseNumber. The return URL then ends in
        /// "releaseNumber=" with nothing after it.
        /// </summary>
        private string ReleaseNumber
        {
            get { return this.Request.QueryString["releaseNumber"]; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Takes the first dashboard row that is returned for this application in release
            // scope.
            var dashboard = StoredProcs
                .Dashboards_GetDashboard(this.ApplicationId, DashboardScopes.Release)
                .ExecuteDataTable()
                .AsStrongTyped<Data.Tables.Dashboards>()
                .FirstOrDefault();

            // With no release dashboard stored for the application, the page stops here and
            // renders nothing.
            if (dashboard == null)
                throw new InvalidOperationException();

            var context = new GadgetContext(this.ApplicationId, this.ReleaseNumber);

            this.MainContent.Add(
                new DashboardHost(dashboard.Dashboard_Id, context, true),
                new HyperLinkButton { Text = "Return to Dashboard", NavigateUrl = WUtil.RoutedUrl<Release2>("releaseNumber=" + this.ReleaseNumber) }
            );
        }
    }
}
