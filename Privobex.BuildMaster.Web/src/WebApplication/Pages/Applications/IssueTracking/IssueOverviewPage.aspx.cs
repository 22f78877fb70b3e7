/*
 * Builds an application's issue list page from its query-string arguments: it loads the
 * application record, offers count, release, status and type dropdowns, filters the issues in
 * GetIssues and lists them in a table under a navigation banner. The same four Select controls are
 * handed to a SimpleFilter in the head and to banner sections, and the filter's keys match the
 * names of the query-string properties that GetIssues reads. Warning boxes flag missing tracker
 * setups, and the configure, create and provider links are shown only when the user's task
 * permissions allow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Tables = Privobex.BuildMaster.Data.Tables;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [Documentation.Tag("issue-tracking")]
    [ApplicationCanonicalUrl("/issues")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [SecuredTaskRequired(SecuredTask.ViewIssues)]
    internal sealed class IssuesOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Only the release number is put into the URL, so the other filters take their defaults:
        /// any status, any type and a count of 25.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return BuildBaseUrl<IssuesOverviewPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        protected override void CreateChildControls()
        {
            // First() throws if no extended row comes back for ApplicationId, so the page cannot
            // render for an unknown application.
            var application = DB.Applications_GetApplication(ApplicationId).Applications_Extended.First();

            this.Title = application.Application_Name + " Issues";

            bool canManageIssues = WebUserContext.CanPerformTask(SecuredTask.IssueTracking, applicationId: this.ApplicationId);

            // Selecting "all" makes GetIssues skip the row limit; each numeric option becomes the
            // Count value that GetIssues parses.
            var count = new Select(
                from n in new[] { 25, 50, 100, 250, 500 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            // The empty value means no status filter. GetIssues compares case-insensitively, so
            // "open" and "closed" here match its "Open" and "Closed" checks.
            var status = new Select(
                new Option("any", ""),
                new Option("open"),
                new Option("closed")
            );

            var release = new Select(
                new Option("any release", ""),
                from r in DB.Releases_GetReleases(ApplicationId)
                select new Option(r.Release_Name, r.Release_Number)
            );

            // "<NULL>" is a sentinel that GetIssues maps to issues with a null Type_Text. Types
            // with null text are left out of the list, so this option is the only way to pick
            // uncategorized issues.
            var type = new Select(
                new Option("any type", ""),
                new Option("uncategorized", "<NULL>"),
                from t in DB.Issues_GetIssueTypes()
                where t.Type_Text != null
                select new Option(t.Type_Text)
            );

            var issues = this.GetIssues();

            // The "no issues" row is always added but is visible only when the filtered list is
            // empty. Its column span of 3 lets it stretch across the table.
            var table = new StyledTable(
                from i in issues
                select new StyledTableRow(new IssueDiv(i, canManageIssues, null)),
                new StyledTableRow(new StyledTableCell("There are no issues to display.") { ColumnSpan = 3 }) { Visible = issues.Count == 0 }
            );

            var filter = new SimpleFilter(table)
            {
                {"Count", count},
                {"ReleaseNumber", release},
                {"Status", status},
                {"Type", type}
            };

            this.HeadContent.Add(filter);

            // This checks for issue-tracking providers across the whole system, not just for this
            // application.
            bool noIssueTrackers = !new DB.Context(false).Providers_GetProviders(ProviderTypes.IssueTracking).Any();
            // The system-wide warning is shown only when the application disallows built-in issues
            // and no provider exists anywhere.
            bool useSystemTracking = !application.IssueTracking_AllowBuildMasterIssues_Indicator && noIssueTrackers;
            // This differs from the check above because it asks whether this application has a
            // provider assigned, even when providers exist elsewhere.
            bool noTrackerForIssues = !application.IssueTracking_AllowBuildMasterIssues_Indicator && !application.IssueTracking_Provider_Id.HasValue;

            bool canEditSettings = WebUserContext.CanPerformTask(SecuredTask.EditSettings, applicationId: this.ApplicationId);

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title,
                    new BannerSection("Count:", count),
                    new BannerSection("Release:", release),
                    new BannerSection("Status:", status),
                    new BannerSection("Type:", type)
                ),
                new ContentContainer(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Issues Overview",
                            new ActionButtonContainer(
                                new ModalHyperLink(IssueTrackerSettingsPage.BuildUrl(this.ApplicationId), "configure") { Visible = canEditSettings },
                                new LiteralHtml(" | ") { Visible = canManageIssues && canEditSettings },
                                new ModalHyperLink(CreateOrEditIssuePage.BuildUrl(applicationId: this.ApplicationId, releaseNumber: this.ReleaseNumber), "create issue") { Visible = canManageIssues }
                            )
                        ),
                        new InfoBox(
                            new P("There are no issue tracking providers configured in BuildMaster."),
                            new ActionButtonContainer(new ButtonLink(ProviderOverviewPage.BuildUrl(ProviderTypes.IssueTracking), "Manage Issue Tracking Providers")) { Visible = WebUserContext.CanPerformTask(SecuredTask.User) }
                        ) { BoxType = InfoBoxType.Warning, Visible = useSystemTracking },
                        new InfoBox(
                            new P("This application does not allow BuildMaster issues to be created and does not have an associated issue tracker."),
                            new ActionButtonContainer(new ButtonLink(EditIssueTrackerPage.BuildUrl(this.ApplicationId), "Assign Issue Tracker Connection")) { Visible = WebUserContext.CanPerformTask(SecuredTask.EditSettings, applicationId: this.ApplicationId) }
                        ) { BoxType = InfoBoxType.Warning, Visible = noTrackerForIssues },
                        table
                    )
                    {
                        Class = "issue-table-container"
                    }
                )
            );
        }
        /// <summary>
        /// Fetches every issue for the application, or for one release when ReleaseNumber is set.
        /// It then filters them in memory in a fixed order: status first, then type, then the row
        /// limit. Because the limit comes last, it counts only issues that passed both filters.
        /// </summary>
        private IList<Tables.Issues_Extended> GetIssues()
        {
            var issues = DB.Issues_GetIssues(ApplicationId, this.ReleaseNumber).AsEnumerable();

            if (!string.IsNullOrEmpty(this.Status))
            {
                // Any status other than open or closed is ignored and leaves the list unfiltered.
                if (string.Equals(this.Status, "Closed", StringComparison.OrdinalIgnoreCase))
                    issues = issues.Where(i => i.Closed_Indicator);
                else if (string.Equals(this.Status, "Open", StringComparison.OrdinalIgnoreCase))
                    issues = issues.Where(i => !i.Closed_Indicator);
            }

            if (!string.IsNullOrEmpty(this.Type))
            {
                if (this.Type == "<NULL>")
                    issues = issues.Where(i => i.Type_Text == null);
                else
                    issues = issues.Where(i => this.Type.Equals(i.Type_Text, StringComparison.OrdinalIgnoreCase));
            }

            // Worked cases: Count "100" gives 100. Count "all" gives null, and the lifted
            // comparison null > 0 is false, so there is no limit. If AH.ParseInt yields no value,
            // as for a missing Count, the fallback gives 25. Count "0" or a negative number also
            // ends up with no limit.
            int? take = (this.Count != "all") ? AH.ParseInt(this.Count) ?? 25 : (int?)null;

            if (take > 0)
                issues = issues.Take(take.Value);

            // Turning the result into a list runs the query once, so issues.Count and the table
            // rows both use the same items.
            return issues.ToList();
        }
    }
}
