/*
 * Renders the applications overview page: a heading, an applications-by-environment gadget and the
 * system-scope dashboard, optionally narrowed to one application group named in the query string.
 * The constructor sets a default title and the blank master page. CreateChildControls first lets
 * the base page build its controls, then loads the dashboard and resolves the group context. When
 * a group is selected, it replaces the title before the heading is created, so the heading shows
 * the group name.
 */
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Gadgets;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication
{
    /// <summary>
    /// The old .aspx address still resolves, but with a temporary redirect to the canonical URL.
    /// </summary>
    [CanonicalUrl("/all-applications")]
    [AlternateUrl("/AllApplications.aspx", RedirectType = RedirectType.TemporaryRedirect)]
    [Tag("applications")]
    internal sealed class AllApplications : LegacyPageBase
    {
        public AllApplications()
        {
            this.Title = "All Applications";
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
        }

        protected override ResourceVersion TargetClientScriptVersion => PrivobexLibCR.Versions.jq161;
        /// <summary>
        /// An empty array means this page declares no secured tasks.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new SecuredTask[0];

        public static string BuildUrl()
        {
            return LegacyPageBase.BuildBaseUrl<AllApplications>();
        }

        /// <summary>
        /// Parsed again from the query string on every access; the nullable result is what decides
        /// whether the page is scoped to one group.
        /// </summary>
        private int? ApplicationGroupId
        {
            get { return Privobex.BuildMaster.Util.Int.ParseN(this.Request.QueryString["applicationGroupId"]); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.AdditionalHeadContent.AddLiteral(
@"
<style type=""text/css"">
    table.styled-table td { white-space: nowrap; }
</style>
");

            // The system-scope dashboard is looked up with a null first argument and only the
            // first row is used; if none exists the page cannot be built and throws.
            var applicationsDashboard = Privobex.BuildMaster.Data.StoredProcs.Dashboards_GetDashboard(null, DashboardScopes.System).ExecuteDataTable().AsStrongTyped<Privobex.BuildMaster.Data.Tables.Dashboards>().FirstOrDefault();
            if (applicationsDashboard == null)
                throw new InvalidOperationException();
            
            var context = GadgetContext.FromApplicationGroup(this.ApplicationGroupId);

            // Only a selected group changes the title; First throws if the id in the query string
            // matches no group.
            if (context.ApplicationGroupId != null)
            {
                var applicationGroup = Privobex.BuildMaster.Data.StoredProcs.ApplicationGroups_GetApplicationGroups().ExecuteDataTable().AsStrongTyped<Privobex.BuildMaster.Data.Tables.ApplicationGroups>().Where(
                    g => g.ApplicationGroup_Id == context.ApplicationGroupId
                    ).First();
                this.Title = "Applications in " + applicationGroup.ApplicationGroup_Name;
            }

            var applicationIndicatorsGadget = new ApplicationsByEnvironmentGadget();

            // Controls are added in display order, and the heading reads Title here, so the
            // group-specific title must already be set above.
            this.MainContent.Add(
                new PageHeading()
                {
                    Title = this.Title,
                    Description = "A summary of the status of all builds in BuildMaster organized by application group, along with each build's current environment and latest execution date."
                },
                applicationIndicatorsGadget.CreateFullSizeGadgetControl(context),
                new DashboardHost(applicationsDashboard.Dashboard_Id, context, false)
            );
        }
    }
}
