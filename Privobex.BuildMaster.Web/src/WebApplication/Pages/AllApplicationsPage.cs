using System.Linq;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    /// <summary>
    /// Lists the active applications the user may view, optionally those of one group, each linked to
    /// its overview.
    /// </summary>
    [CanonicalUrl("/all-applications")]
    [PageTitle("Applications")]
    internal sealed class AllApplicationsPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? GroupId { get; set; }

        public static string BuildUrl(int? groupId = null) => HttpArgumentProvider.BuildUrl<AllApplicationsPage>(Arg("GroupId", groupId));

        protected override void CreateChildControls()
        {
            if (this.GroupId != null)
                this.Title = "Applications in " + ApplicationCache.GetGroup(this.GroupId.Value)?.ApplicationGroup_Name;

            var applications = ApplicationCache.GetApplications()
                .Where(a => this.GroupId == null || a.ApplicationGroup_Id == this.GroupId)
                .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ApplicationView, applicationId: a.Application_Id))
                .OrderBy(a => a.ApplicationGroup_Name)
                .ThenBy(a => a.Application_Name)
                .ToList();

            var table = new StyledTable(new StyledTableHeaderRow("Application", "Group")) { Visible = applications.Count > 0 };
            foreach (var a in applications)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new A(ApplicationOverviewPage.BuildUrl(a.Application_Id), a.Application_Name),
                        a.ApplicationGroup_Id == null ? (object)string.Empty : new A(BuildUrl(a.ApplicationGroup_Id), a.ApplicationGroup_Name)
                    )
                );
            }

            this.MainContent.Add(
                new Banner(new BannerSection(new H1(this.Title))),
                new ContentContainer(
                    new P("There are no applications to show.") { Visible = applications.Count == 0 },
                    table
                )
            );
        }
    }
}
