/*
 * Lists one application's issues in a table that can be filtered by count, release, status and
 * type through optional query-string arguments. CreateChildControls builds the table once and
 * passes it to CreateHeaderControls, which links the four select lists to it through SimpleFilter
 * and puts them in the banner. It then passes the table to CreateMainControls, which fills it with
 * two rows per issue from GetIssues and adds the action links. The table is the UpdateOnClose
 * target of the delete buttons and the quick refresh link. DeleteIssue and QuickRefreshAsync are
 * static Ajax methods that take the application id as an argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [CanonicalUrl("/issues")]
    [PageTitle("Issues")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplications)]
    internal sealed class IssuesOverviewPage : BuildMasterSimplePage, IApplicationHandler
    {
        public ApplicationId ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }
        /// <summary>
        /// Count is kept as a string so that the literal "all" can be passed. GetIssues turns it
        /// into a row limit.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        /// <summary>
        /// Only the release filter is set here. Count, Status and Type are left out and take their
        /// defaults in GetIssues.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, string releaseNumber = null)
        {
            return BuildUrlBase<IssuesOverviewPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            // One instance is shared by the filter, the issue rows and the UpdateOnClose targets,
            // so it must exist before both helpers run.
            var tblIssues = new StyledTable { ID = "tblIssues", IsIdRequired = true, Class = "issues-table" };
            this.CreateHeaderControls(tblIssues);
            this.CreateMainControls(tblIssues);
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static void DeleteIssue(int applicationId, int issueId)
        {
            if (!UserContext.Current.CanPerformTask(BuildMasterSecuredTask.DeleteIssues, applicationId: applicationId))
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.DeleteIssues, UserContext.Current.UserInfo.Name);

            DB.Issues_DeleteIssue(applicationId, issueId);
        }

        private void CreateHeaderControls(StyledTable tblIssues)
        {
            // Option values are the number texts, and the "all" value matches the literal test in
            // GetIssues.
            var countSelect = new Select(
                from n in new[] { 25, 50, 100, 250, 500 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            // "any" carries an empty value, which leaves Status empty so no status filter applies.
            var statusSelect = new Select(
                new Option("any", ""),
                new Option("open"),
                new Option("closed")
            );

            var releaseSelect = new Select(
                new Option("any release", ""),
                from r in DB.Releases_GetReleases(Application_Id: this.ApplicationId)
                select new Option(r.Release_Name, r.Release_Number)
            );

            // The "<NULL>" value selects issues whose Type_Text is null. Types with null text are
            // excluded from the list, so "uncategorized" is the only option for them.
            var typeSelect = new Select(
                new Option("any type", ""),
                new Option("uncategorized", "<NULL>"),
                from t in DB.Issues_GetIssueTypes()
                where t.Type_Text != null
                select new Option(t.Type_Text)
            );

            // The filter keys are the same names as the query-string properties that GetIssues
            // reads.
            var filter = new SimpleFilter(tblIssues);
            filter.Add("Count", countSelect);
            filter.Add("ReleaseNumber", releaseSelect);
            filter.Add("Status", statusSelect);
            filter.Add("Type", typeSelect);
            this.HeadContent.Add(filter);

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId,
                    this.Title,
                    new BannerSection("Count:", countSelect),
                    new BannerSection("Release:", releaseSelect),
                    new BannerSection("Status:", statusSelect),
                    new BannerSection("Type:", typeSelect)
                )
            );
        }
        private void CreateMainControls(StyledTable tblIssues)
        {
            var app = ApplicationCache.GetApplication(this.ApplicationId);
            // A default configuration is used when TryCreate returns null, so appConfig is never
            // null below.
            var appConfig = ApplicationConfiguration.TryCreate(app) ?? new ApplicationConfiguration();

            this.Title = app.Application_Name + " Issues";

            bool canManageApp = this.User.CanPerformTask(BuildMasterSecuredTask.ManageApplications, applicationId: this.ApplicationId);
            // Changing issues needs both permission (ManageApplications or DeleteIssues) and
            // AllowBuildMasterIssues. Permission alone is not enough when the application
            // disallows issues.
            bool allowIssueChange = (canManageApp || this.User.CanPerformTask(BuildMasterSecuredTask.DeleteIssues, applicationId: this.ApplicationId)) && appConfig.AllowBuildMasterIssues;
            var issues = this.GetIssues();
            foreach (var issue in issues)
            {
                InfoBlock statusBlock;
                // The status text comes from the tracker when present. Otherwise it falls back to
                // "Closed" or "Open" from the indicator.
                if ((bool)issue.Closed_Indicator)
                    statusBlock = InfoBlock.Success(issue.IssueTracker_IssueStatus_Text ?? "Closed");
                else
                    statusBlock = InfoBlock.Warning(issue.IssueTracker_IssueStatus_Text ?? "Open");

                A issueLink;
                // Without an external URL, the link opens ViewIssuePage in a modal. With one, it
                // opens that URL in a new tab. In both cases the label is the tracker id or,
                // failing that, "#" plus Issue_Id, e.g. "#42".
                if (string.IsNullOrEmpty(issue.IssueTracker_IssueUrl_Text))
                {
                    issueLink = new ModalHyperLink(
                        ViewIssuePage.BuildUrl(issue.Application_Id, issue.Issue_Id),
                        issue.IssueTracker_IssueId_Text ?? $"#{issue.Issue_Id}"
                    );
                }
                else
                {
                    issueLink = new A(issue.IssueTracker_IssueUrl_Text, issue.IssueTracker_IssueId_Text ?? $"#{issue.Issue_Id}") { Target = "_blank" };
                }

                // The button shows only when changes are allowed and the issue has no
                // IssueTracker_IssueId_Text.
                var deleteButton = new SmallDeleteActionButton(ActionHandlerDirective.Create<int, int>(DeleteIssue, issue.Application_Id, issue.Issue_Id))
                {
                    Visible = allowIssueChange && issue.IssueTracker_IssueId_Text == null,
                    ConfirmationMessage = "Are you sure you want to delete this issue? This action cannot be undone.",
                    UpdateOnClose = tblIssues
                };

                // Each issue takes two rows: this six-cell summary row, then a description row
                // spanning all six columns.
                tblIssues.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(issueLink) { Class = "content-width" },
                        new StyledTableCell(issue.Release_Name),
                        new StyledTableCell(issue.Type_Text) { Class = "content-width" },
                        new StyledTableCell(statusBlock) { Class = "content-width" },
                        new StyledTableCell(issue.Title_Text),
                        deleteButton
                    )
                );
                tblIssues.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(new LiteralHtml(issue.Description_Text, issue.IssueTracker_IssueId_Text == null)) { ColumnSpan = 6, Style = "font-size: 90%" }
                    )
                );
            }
            // An empty result gets a single placeholder row across all six columns.
            if (issues.Count == 0)
            {
                tblIssues.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no issues to display.") { ColumnSpan = 6 }
                    )
                );
            }

            bool issueTrackingDisabled = !appConfig.AllowBuildMasterIssues;
            var actions = new List<Control>();
            // Quick refresh is always offered. The other two links depend on permissions.
            actions.Add(new ActionHyperLink(ActionHandlerDirective.CreateAsync<int>(QuickRefreshAsync, app.Application_Id), "quick refresh") { UpdateOnClose = tblIssues });

            if (canManageApp)
                actions.Add(new ModalHyperLink(EditApplicationIssueSourcePage.BuildUrl(this.ApplicationId), "configure external source"));

            if (allowIssueChange)
                actions.Add(new ModalHyperLink(CreateOrEditIssuePage.BuildUrl(this.ApplicationId, this.ReleaseNumber), "add issue"));

            this.MainContent.Add(
                new ContentContainer(
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Issues Overview",
                            new ActionButtonContainer(
                                actions.Interleave(() => new LiteralHtml(" | "))
                            )
                        ),
                        new InfoBox(new P("This application is not ", new A(AdvancedApplicationSettingsPage.BuildUrl(this.ApplicationId), "configured"), " to allow new issues to be created" + (issues.Count() == 0 ? ", and has not pulled any issues from an external source." : ".")))
                        {
                            BoxType = InfoBoxType.Information,
                            Visible = issueTrackingDisabled
                        },
                        tblIssues
                    ) { Class = "issue-table-container" }
                )
            );
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static async System.Threading.Tasks.Task QuickRefreshAsync(int applicationId)
        {
            // The pull is started for the given application before the delay, so the Ajax call
            // completes only after that wait.
            ServiceUtil.RunIssuePullExecuter(applicationId: applicationId);

            // wait one second
            await System.Threading.Tasks.Task.Delay(1000);
        }

        private IList<Issues_Extended> GetIssues()
        {
            var context = new DB.Context(false);
            // An empty ReleaseNumber and a number that matches no release both pass null as the
            // release id, the latter through the null-conditional.
            IEnumerable<Issues_Extended> issues = context.Issues_GetIssues(this.ApplicationId, string.IsNullOrEmpty(this.ReleaseNumber) ? null : context.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber)?.Release_Id);

            // A Status other than "open" or "closed" (any case) leaves the list unfiltered.
            if (!string.IsNullOrEmpty(this.Status))
            {
                if (string.Equals(this.Status, "Closed", StringComparison.OrdinalIgnoreCase))
                    issues = issues.Where(i => (bool)i.Closed_Indicator);
                else if (string.Equals(this.Status, "Open", StringComparison.OrdinalIgnoreCase))
                    issues = issues.Where(i => (bool)!i.Closed_Indicator);
            }

            if (!string.IsNullOrEmpty(this.Type))
            {
                // "<NULL>" must match exactly. Other type names are compared ignoring case.
                if (this.Type == "<NULL>")
                    issues = issues.Where(i => i.Type_Text == null);
                else
                    issues = issues.Where(i => this.Type.Equals(i.Type_Text, StringComparison.OrdinalIgnoreCase));
            }

            // "all" gives null and no limit. A missing value or one ParseInt cannot read gives 25,
            // and "100" gives 100. A null, zero or negative limit fails the lifted "> 0" test, so
            // "0" also returns every issue.
            int? maxCount = (this.Count == "all") ? (int?)null : (AH.ParseInt(this.Count) ?? 25);
            if (maxCount > 0)
            {
                issues = issues.Take(maxCount.Value);
            }

            // Materializing once means the later foreach and both Count uses read the same list
            // instead of re-running the query and filters.
            return issues.ToList();
        }
    }
}
