/*
 * Shows one issue of an application as a read-only table in a modal window, with buttons to close,
 * re-open or edit it. The issue is loaded by application and query-string issue ID each time the
 * child controls are built. If no issue is found, an error box and a close button are shown
 * instead and nothing else is built. Permission checks decide which action buttons are visible.
 * The close button's postback handler writes the state change and closes the modal.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using W = Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [PageTitle("View Issue")]
    [ModalPage(Width = 700, Height = 500)]
    [Tag("issue-tracking")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [ApplicationCanonicalUrl("/issues/view")]
    [SecuredTaskRequired(SecuredTask.IssueTracking_View)]
    internal sealed class ViewIssuePage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Read from the query string; BuildUrl writes it under the same name, so a renamed
        /// property would break links built here.
        /// </summary>
        [QueryStringArgument]
        public int IssueId { get; set; }

        /// <summary>
        /// Builds the page URL for an application with the issue ID added as a query argument,
        /// which the IssueId property then reads.
        /// </summary>
        public static string BuildUrl(int applicationId, int issueId)
        {
            return BuildBaseUrl<ViewIssuePage>(applicationId,
                ViewIssuePage.Arg(nameof(IssueId),issueId));
        }

        protected override void CreateChildControls()
        {
            var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
            // A missing issue stops the build here, so the table and handlers below are never
            // created.
            if (issue == null)
            {
                this.ShowError("The associated issue was not found.");
                return;
            }

            var hasManagePermissions = WebUserContext.CanPerformTask(SecuredTask.IssueTracking_Manage, null, this.ApplicationId);
            var hasCreatePermissions = WebUserContext.CanPerformTask(SecuredTask.IssueTracking_Manage, null, this.ApplicationId);

            var closeButton = new W.ButtonLinks.PostBackButtonLink
            {
                InnerText = issue.Closed_Indicator ? "Re-open Issue" : "Close Issue",
                Visible = hasManagePermissions
            };

            // The handler captures the issue loaded in this build. Whether it closes or re-opens
            // therefore depends on the closed flag as it was read, not on a fresh read when the
            // click is handled.
            closeButton.Click += (s, e) =>
            {
                if (issue.Closed_Indicator)
                    DB.Issues_ReopenIssue(this.ApplicationId, this.IssueId);
                else
                    DB.Issues_CloseIssue(this.ApplicationId, this.IssueId);

                // Closes the modal after the database call, so the state change is done before the
                // window goes away.
                this.CloseModalWindow(true);
            };

            // Links to the create-or-edit page with the current issue ID passed as the edit
            // argument.
            var editButton = new W.ButtonLinks.ButtonLink
            {
                Visible = hasCreatePermissions,
                InnerText = "Edit Issue",
                Href = CreateOrEditIssuePage.BuildUrl(this.ApplicationId, edit: this.IssueId)
            };

            // Text from the issue tracker wins. Without it the label falls back to the closed
            // flag, e.g. null text with the flag set gives "Closed".
            var statusLabel = issue.IssueTracker_IssueStatus_Text ?? (issue.Closed_Indicator ? "Closed" : "Open");
            // Open issues are shown as a warning block and closed ones as normal.
            var statusType = issue.Closed_Indicator ? W.InfoBlockType.Normal : W.InfoBlockType.Warning;

            // Optional rows stay in the table but are hidden when their value is null. The
            // description is HTML-encoded before going into a literal, so any markup in it is
            // shown as text.
            this.MainContent.Add(
                new W.StyledTable(
                    new W.StyledTableRow(new W.StyledTableCell(new W.SimpleHtml.B(issue.Title_Text)) { ColumnSpan = 2 }),
                    new W.StyledTableRow("Type", issue.Type_Text ?? "") { Visible = issue.Type_Text != null },
                    new W.StyledTableRow("Status", new W.InfoBlock(statusLabel, Util.ConcatNE(" on ", WUtil.FormatUtcDateTime(issue.ClosedOn_Date)))
                    {
                        BlockType = statusType,
                        Solid = false
                    }),
                    new W.StyledTableRow("Release", issue.Release_Name ?? "(no release)"),
                    new W.StyledTableRow("Created", WUtil.FormatFriendlyUserActionTime(issue.CreatedBy_User_Name, issue.CreatedOn_Date)),
                    new W.StyledTableRow("Issue Tracker ID", new W.SimpleHtml.A(issue.IssueTracker_IssueId_Text ?? "") { Target = "_blank", Href = issue.IssueTracker_IssueUrl_Text }) { Visible = issue.IssueTracker_IssueId_Text != null },
                    new W.StyledTableRow("Opened In Package", issue.OpenedOn_Original_Build_Number ?? "") { Visible = issue.OpenedOn_Original_Build_Number != null },
                    new W.StyledTableRow("Closed In Package", issue.ClosedOn_Original_Build_Number ?? "") { Visible = issue.ClosedOn_Original_Build_Number != null },
                    new W.StyledTableRow(new W.StyledTableCell(new W.SimpleHtml.B("Description")) { ColumnSpan = 2, Visible = issue.Description_Text != null }),
                    new W.StyledTableRow(new W.StyledTableCell(new LiteralControl(System.Web.HttpUtility.HtmlEncode(issue.Description_Text ?? ""))) { ColumnSpan = 2, Visible = issue.Description_Text != null }),
                    new W.StyledTableRow(new W.StyledTableCell(new W.SimpleHtml.B("Operations")) { ColumnSpan = 2}) { Visible = issue.BuildMasterIssue_Indicator && (hasManagePermissions || hasCreatePermissions) },
                    new W.StyledTableRow(new W.StyledTableCell(new W.Layout.ActionButtonContainer(closeButton, " ", editButton)) { ColumnSpan = 2 }) { Visible = issue.BuildMasterIssue_Indicator }
                )
            );

            // The close button is added after the table, so it appears below the issue details.
            this.MainContent.Add(
                new W.Layout.ActionButtonContainer(
                    new W.ButtonLinks.CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Shows the given content inside an error box and adds a close button below it, so the
        /// modal can still be dismissed.
        /// </summary>
        private void ShowError(params object[] content)
        {
            this.MainContent.Add(
                new W.InfoBox(W.InfoBoxType.Error, new W.SimpleHtml.Div(content)),
                new W.Layout.ActionButtonContainer(
                    new W.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
