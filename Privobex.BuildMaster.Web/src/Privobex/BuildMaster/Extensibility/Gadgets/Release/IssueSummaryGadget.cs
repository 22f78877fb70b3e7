/*
 * Renders the issue list for a release or build. It reads the user's issue permissions and drops
 * issues whose type the user has hidden. It then builds either one release table or three build
 * tables through CreateTable. AppendAdminRow adds create and sync buttons under the last table.
 * Each issue row carries an ajax link to ToggleIssueStatus, which re-reads the issue and re-checks
 * permission before closing or reopening it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Users;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Issue Summary", "Displays an issue tracking summary for the release.", GadgetScope.Release | GadgetScope.Build)]
    public sealed class IssueSummaryGadget : GadgetBase
    {
        // Persisted so the editor's choice holds; a gadget saved before it was persisted shows descriptions, as it did.
        [Persistent]
        public bool IncludeDescriptions { get; set; } = true;

        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var canViewIssues = WebUserContext.CanPerformTask(SecuredTask.Issue_View,
                    applicationId: context.ApplicationId);

            // Creating also needs the application to allow BuildMaster issues; the &&
            // short-circuits, so the application is loaded only when the user holds Issue_Create,
            // and First throws if the lookup returns no row.
            bool canCreateIssues =
                WebUserContext.CanPerformTask(SecuredTask.Issue_Create, applicationId: context.ApplicationId)
                && StoredProcs.Applications_GetApplication(context.ApplicationId.Value).Execute().Applications_Extended.First().IssueTracking_AllowBuildMasterIssues_Indicator;

            var canCloseIssues = WebUserContext.CanPerformTask(
                SecuredTask.Issue_Close, applicationId: context.ApplicationId);

            var canEditIssues = WebUserContext.CanPerformTask(
                SecuredTask.Issue_Edit, applicationId: context.ApplicationId);

            var canSyncIssues = WebUserContext.CanPerformTask(
                SecuredTask.Issue_Sync, applicationId: context.ApplicationId);

            if (!canViewIssues)
                return new StyledTable(new StyledTableHeaderRow("Issues")).AddEmptyMessage("Not authorized to view issues.");

            var hiddenIssueTypes = UserConfig.HiddenIssueTypes;
            // Each issue is tagged with whether its type text is in the user's hidden list, so the
            // unfiltered total survives filtering; for example 10 issues with 3 of hidden types
            // give issues.Count 7 and hiddenCount 3, and the release heading reads "Showing 7 of
            // 10 Issues in Release ...".
            var allIssues = StoredProcs.Issues_GetIssues(context.ApplicationId, context.ReleaseNumber, context.BuildNumber)
                .Enumerate()
                .Select(i => new { Issue = i, Hidden = hiddenIssueTypes.Contains(i.Type_Text) })
                .ToList();
            var issues = allIssues.Where(i => !i.Hidden).Select(i => i.Issue).ToList();
            var hiddenCount = allIssues.Count - issues.Count;

            // Returning here means CreateTable in release scope always receives at least one
            // issue; the message says build or release by whether a build number is set, and the
            // italic note appears only when some issues were hidden.
            if (!issues.Any())
            {
                var outerTable = new StyledTable(
                    new StyledTableHeaderRow("Issues"),
                    new StyledTableRow(
                        new Div("There are no issues associated with this ", (context.BuildNumber != null ? "build" : "release"), ".", (hiddenCount > 0 ? (object)new I(" (" + hiddenCount + " issues hidden based on user preferences)") : "")
                        )
                    )
                );

                AppendAdminRow(context, canCreateIssues, canSyncIssues, outerTable);
                return outerTable;
            }

            var container = new Div()
            {
                IsIdRequired = false,
                Class = "issue-table-container"
            };

            // In build scope the filtered list is split three ways by comparing the original open
            // and close build numbers with the current one: an issue opened and closed in the same
            // build appears in both of the first two tables, and every issue matching neither goes
            // to the third.
            if (context.BuildNumber != null)
            {
                var createdIssues = CreateTable("Issues New in Build " + context.BuildNumber, context, canCloseIssues, canEditIssues, issues.Where(i => i.OpenedOn_Original_Build_Number == context.BuildNumber));
                var closedIssues = CreateTable("Issues Closed in Build " + context.BuildNumber, context, canCloseIssues, canEditIssues, issues.Where(i => i.ClosedOn_Original_Build_Number == context.BuildNumber));
                var openIssues = CreateTable("Issues Open from Previous Builds", context, canCloseIssues, canEditIssues, issues.Where(i => i.OpenedOn_Original_Build_Number != context.BuildNumber && i.ClosedOn_Original_Build_Number != context.BuildNumber));

                container.Controls.Add(createdIssues, closedIssues, openIssues);

                // The admin row goes on the third table because that table is added to the
                // container last, so the buttons sit under all three tables.
                AppendAdminRow(context, canCreateIssues, canSyncIssues, openIssues);
            }
            else
            {
                var outerTable = CreateTable((hiddenCount > 0 ? $"Showing {issues.Count} of {allIssues.Count}" : "All") + " Issues in Release " + context.ReleaseNumber, context, canCloseIssues, canEditIssues, issues);
                container.Controls.Add(outerTable);
                AppendAdminRow(context, canCreateIssues, canSyncIssues, outerTable);
            }

            return container;
        }

        /// <summary>
        /// Returns without a row when neither button would show; otherwise both links are built and
        /// each is hidden through Visible, so a user with only sync rights sees just the refresh
        /// button. The sync URL takes no build number.
        /// </summary>
        private static void AppendAdminRow(GadgetContext context, bool canCreate, bool canSync, StyledTable table)
        {
            if (!canCreate && !canSync)
                return;

            table.Rows.Add(
                new StyledTableRow(
                    new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            Visible = canCreate,
                            InnerText = "Create Issue",
                            Href = CreateOrEditIssuePage.BuildUrl(context.ApplicationId.Value, context.ReleaseNumber, context.BuildNumber)
                        },
                        " ",
                        new OpenModalButtonLink
                        {
                            Visible = canSync,
                            InnerText = "Refresh External Issues",
                            Href = SyncIssuesPage.BuildUrl(context.ApplicationId.Value, context.ReleaseNumber),
                            Class = "buttonMinor"
                        }
                    )
                )
            );
        }

        /// <summary>
        /// The issue sequence is enumerated twice, once for the rows and once by Any, so a deferred
        /// Where passed in is evaluated twice.
        /// </summary>
        private StyledTable CreateTable(string heading, GadgetContext context, bool canClose, bool canEdit, IEnumerable<Issues_Extended> issues)
        {
            var outerTable = new StyledTable();
            outerTable.Rows.Add(new StyledTableHeaderRow(heading));

            foreach (var iss in issues)
            {
                // An external tracker's own status text wins; issues without one show Closed or
                // Open from the closed flag.
                var status = iss.IssueTracker_IssueStatus_Text ?? (iss.Closed_Indicator ? "Closed" : "Open");
                // Edit and toggle controls appear only on BuildMaster issues; the toggle needs
                // edit rights to reopen a closed issue and close rights to close an open one, the
                // same rule ToggleIssueStatus applies when called. The description is hidden when
                // IncludeDescriptions is off or the text is empty, and the footer shows the
                // external tracker id in preference to the internal one.
                outerTable.Rows.Add(
                    new StyledTableRow(
                        new Div(
                            new Div(
                                new Span(new StatusImg
                                {
                                    Status = iss.Closed_Indicator ? StatusType.Success : StatusType.Active
                                }), " ",
                                new B(Util.ConcatNE(iss.Type_Text, " - ")),
                                new B(new ModalHyperLink { Text = iss.Title_Text, NavigateUrl = ViewIssuePage.BuildUrl(iss.Application_Id, iss.Issue_Id) }),
                                new Span(
                                    new SmallEditButton
                                    {
                                        Visible = iss.BuildMasterIssue_Indicator && canEdit,
                                        NavigateUrl = CreateOrEditIssuePage.BuildUrl(context.ApplicationId.Value, issueId: iss.Issue_Id)
                                    },
                                    new ActionHyperLink
                                    {
                                        Visible = iss.BuildMasterIssue_Indicator && (iss.Closed_Indicator ? canEdit : canClose),
                                        CssClass = iss.Closed_Indicator ? "SmallRedoButton" : "SmallDeployButton",
                                        ToolTip = iss.Closed_Indicator ? "Re-open issue" : "Close issue",
                                        ActionHandler = ActionHandlerDirective.Create<int, int, string>(ToggleIssueStatus, iss.Application_Id, iss.Issue_Id, context.BuildNumber),
                                        RefreshOnClose = true
                                    }
                                ) { Class = "issue-admin" }
                            ) { Class = "issue-heading" },
                            new Pre(iss.Description_Text ?? "") { Class = "issue-description", Visible = this.IncludeDescriptions && !string.IsNullOrEmpty(iss.Description_Text) },
                            new Div(
                                new B(Util.CoalesceStr(iss.IssueTracker_IssueId_Text, iss.Issue_Id)) { Class = "id" }, " - [",
                                new I(status), "]"
                            ) { Class = "issue-footer" }
                        ) { Class = "issue" }
                    )
                );
            }

            // Reached with an empty sequence only in build scope, where one partition can be
            // empty; such a table reads "There are no issues in this context." under its own
            // heading.
            if (!issues.Any())
            {
                string area = string.IsNullOrEmpty(context.BuildNumber) ? "associated with this release." : "in this context.";
                outerTable.AddEmptyMessage("There are no issues " + area);
            }

            return outerTable;
        }

        /// <summary>
        /// Runs as an ajax call with the arguments bound when the row was rendered. The attribute
        /// demands only Applications_ViewApplication, so the Issue_Edit or Issue_Close right is
        /// checked here from the issue's stored state at call time; a missing issue or a lacking
        /// right returns silently. A click on a stale page whose issue was closed meanwhile
        /// therefore reopens it.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        [SecuredTaskRequired(SecuredTask.Applications_ViewApplication)]
        private static void ToggleIssueStatus(int applicationId, int issueId, string buildNumber)
        {
            var issue = StoredProcs.Issues_GetIssue(applicationId, issueId).Execute();
            if (issue == null)
                return;

            if (!WebUserContext.CanPerformTask(issue.Closed_Indicator ? SecuredTask.Issue_Edit : SecuredTask.Issue_Close, applicationId: applicationId))
                return;

            if (issue.Closed_Indicator)
            {
                StoredProcs.Issues_ReopenIssue(applicationId, issueId, buildNumber).Execute();
            }
            else
            {
                StoredProcs.Issues_CloseIssue(applicationId, issueId, buildNumber).Execute();
            }
        }
    }
}
