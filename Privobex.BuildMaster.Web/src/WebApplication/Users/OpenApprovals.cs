/*
 * Lists the active builds awaiting promotion whose next-environment approval requirements are
 * still open and name the current user or one of their groups. There is one row per open
 * requirement, with links and an Approve button that go to the build's page. A deferred LINQ query
 * over stored procedures feeds a StyledTable, which is added to the main content and given a
 * placeholder row when no requirement matches.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Users
{
    [PageTitle("My Approvals")]
    [Tag("approvals")]
    public sealed class OpenApprovals : LegacyPageBase
    {
        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new Breadcrumb()
                {
                    { "System Overview", BuildMasterOverviewPage.BuildUrl() },
                    { "My Approvals", string.Empty }
                }
            );

            var userName = WebUserContext.Current.UserInfo.UserName;
            // Groups go into a case-insensitive set, so group names match without regard to case,
            // as user names do below.
            var userGroups = WebUserContext.Current.UserInfo.Groups.ToHashSet(StringComparer.OrdinalIgnoreCase);

            // The query is deferred and runs at the foreach below. For each application it fetches
            // active builds that have a next environment, sorts them, and then makes one approvals
            // call per build.
            var builds =
                from a in Privobex.BuildMaster.Data.StoredProcs.Applications_GetApplications(null, null).Execute()
                from b in Privobex.BuildMaster.Data.StoredProcs.Builds_GetBuilds(a.Application_Id, null, BuildStatus.Active, null).Execute()
                where b.Next_Environment_Id != null
                orderby b.Application_Name, b.Release_Sequence descending, b.Build_Sequence descending
                select new { Build = b, Approvals = Privobex.BuildMaster.Data.StoredProcs.Promotions_GetApprovalsReceived(b.Application_Id, b.Release_Number, b.Build_Number, b.Next_Environment_Id, null).Execute() } into b
                select new
                {
                    // A requirement is kept when it is type "U" and names this user, or type "G"
                    // and names one of this user's groups. Received approvals are grouped by the
                    // requirement they answer.
                    Build = b.Build,
                    Requirements = b.Approvals.BuildPromotionRequirements_Extended
                    .Where(r => (r.RequirementType_Code == "U" && string.Equals(r.Principal_Name, userName, StringComparison.OrdinalIgnoreCase)) || (r.RequirementType_Code == "G" && userGroups.Contains(r.Principal_Name)))
                    .ToList(),
                    Approvals = b.Approvals.BuildApprovalsReceived_Extended.ToLookup(a => a.Original_Requirement_Id)
                } into b
                select new
                {
                    // A requirement stays open while its approvals number fewer than
                    // RequiredInGroup_Count, or 1 when that is null. For example, with a count of
                    // 2 and one approval received, 1 < 2 keeps it. A requirement with no approvals
                    // gets an empty lookup group, which counts as 0.
                    Build = b.Build,
                    Requirements = b.Requirements
                    .Where(r => b.Approvals[r.Requirement_Id].Count() < (r.RequiredInGroup_Count ?? 1))
                    .ToList()
                } into b
                where b.Requirements.Count > 0
                from r in b.Requirements
                select new
                {
                    // The result is flattened, so a build with two open requirements produces two
                    // rows.
                    Build = b.Build,
                    Requirement = r,
                };

            // The sixth header cell is left blank to head the Approve button column.
            var table = new StyledTable(new StyledTableHeaderRow("Application", "Next Environment", "Release", "Build", "Description", new StyledTableHeaderCell()));
            foreach (var b in builds)
            {
                // A null Release_Id becomes 0 in the release link. The release number is
                // URL-escaped in both build URLs.
                table.Rows.Add(new StyledTableRow(
                    new SecuredLink() { Text = b.Build.Application_Name, NavigateUrl = ApplicationOverviewPage.BuildUrl(b.Build.Application_Id), HideIfUnauthorized = false, ApplicationId = b.Build.Application_Id, Tasks = new[] { SecuredTasks.Applications_Deployment_View } },
                    b.Build.Next_Environment_Name,
                    new SecuredLink() { Text = b.Build.Release_Name, NavigateUrl = Pages.Releases.ReleaseOverviewPage.BuildUrl(b.Build.Application_Id, b.Build.Release_Id.GetValueOrDefault()), HideIfUnauthorized = false, ApplicationId = b.Build.Application_Id, Tasks = new[] { SecuredTasks.Applications_View } },
                    new SecuredLink() { Text = b.Build.Build_Number, NavigateUrl = WUtil.RoutedUrl<Applications.Builds.Build>(b.Build.Application_Id, $"releaseNumber={Uri.EscapeDataString(b.Build.Release_Number)}", $"buildNumber={b.Build.Build_Number}"), HideIfUnauthorized = false, ApplicationId = b.Build.Application_Id, Tasks = new[] { SecuredTasks.Builds_View } },
                    b.Requirement.Requirement_Description ?? string.Empty,
                    new Privobex.Web.Controls.ButtonLinks.ButtonLink() { InnerText = "Approve", Href = WUtil.RoutedUrl<Privobex.BuildMaster.Web.WebApplication.Applications.Builds.Build>(b.Build.Application_Id, "releaseNumber=" + Uri.EscapeDataString(b.Build.Release_Number), "buildNumber=" + b.Build.Build_Number) }
                ));
            }

            this.MainContent.Add(table);

            // The header row counts toward Rows, so a count of 1 or less means no data rows. The
            // placeholder cell spans the header's cell count.
            if (table.Rows.Count <= 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no approvals required by you at this time.") { ColumnSpan = table.Rows[0].Cells.Count }));
        }

        /// <summary>
        /// The page declares no secured tasks.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new SecuredTask[] { };
    }
}
