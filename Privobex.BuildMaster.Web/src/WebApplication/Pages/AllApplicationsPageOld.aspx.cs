/*
 * Renders the full-size applications-by-environment gadget for the whole system or, when the
 * optional ApplicationGroupId query argument is given, for one application group.
 * CreateChildControls first requires that a system-scoped dashboard exists. It then builds a
 * GadgetContext from the argument, retitles the page with the group's name when a group is set,
 * and adds a breadcrumb followed by the gadget's control.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Gadgets;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [Tag("applications")]
    [PageTitle("All Applications")]
    [CanonicalUrl("/all-applications-old")]
    internal sealed class AllApplicationsPageOld : BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }

        public static string BuildUrl(int? applicationGroupId = null)
        {
            return BuildBaseUrl<AllApplicationsPageOld>(Arg("ApplicationGroupId", applicationGroupId));
        }

        protected override void CreateChildControls()
        {
            // Keeps the cells of styled tables on one line.
            this.HeadContent.Add(
                new StyleBlock(
                  @"table.styled-table td { white-space: nowrap; }"
                )
            );

            // If no system dashboard exists, rendering stops with an InvalidOperationException
            // before any gadget is built.
            if (StoredProcs.Dashboards_GetDashboard(null, DashboardScopes.System).Execute() == null)
                throw new InvalidOperationException();

            var gadget = new ApplicationsByEnvironmentGadget();
            var context = GadgetContext.FromApplicationGroup(ApplicationGroupId);

            if (context.ApplicationGroupId.HasValue)
            {
                // Loads every group and filters in memory; First throws InvalidOperationException
                // if no group has the requested id.
                var appGroup = StoredProcs.ApplicationGroups_GetApplicationGroups().Execute().Where(g => g.ApplicationGroup_Id == context.ApplicationGroupId).First();
                this.Title = "Applications in " + appGroup.ApplicationGroup_Name;
            }

            // The breadcrumb's last entry keeps the label "All Applications" even when the title
            // names a group.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { "System Overview", BuildMasterOverviewPage.BuildUrl() },
                    { "All Applications", "" }
                },
                gadget.CreateFullSizeGadgetControl(context)
            );
        }
    }
}
