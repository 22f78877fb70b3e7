/*
 * Builds a page, restricted to the ManageTopMenu task, that looks up the current application's
 * application-scoped dashboard. It shows that dashboard in a DashboardHost, followed by a link
 * back to the application overview page.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Dashboard
{
    [Tag( "dashboards" )]
    [Tag( "builds" )]
    public sealed class Edit : LegacyPageBase
    {
        public Edit()
        {
            // Set in the constructor, so the master page is assigned before the page lifecycle
            // applies it.
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
        }

        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuiltInTasks.ManageTopMenu }; }
        }

        protected override void CreateChildControls()
        {
            // The base implementation runs first, so the controls it builds exist before
            // MainContent is filled.
            base.CreateChildControls();

            // Only the first application-scoped dashboard is used. If none exists, the page throws
            // InvalidOperationException instead of showing an empty host.
            var dashboard = Privobex.Data.DataTableExtensions.AsStrongTyped<Dashboards>(StoredProcs.Dashboards_GetDashboard( this.ApplicationId, DashboardScopes.Application ).ExecuteDataTable()).FirstOrDefault();
            if ( dashboard == null )
                throw new InvalidOperationException();

            // The gadget context is tied to this application's id and is handed to the dashboard
            // host.
            var gadgetContext = new GadgetContext( ApplicationId );

            // The controls are added in this order, so the dashboard renders above the return
            // link.
            this.MainContent.Add(
                new DashboardHost( dashboard.Dashboard_Id, gadgetContext, true ),
                new HyperLinkButton { Text = "Return to Dashboard", NavigateUrl = Pages.Applications.ApplicationOverviewPage.BuildUrl( ApplicationId ) }
            );
        }
    }
}
