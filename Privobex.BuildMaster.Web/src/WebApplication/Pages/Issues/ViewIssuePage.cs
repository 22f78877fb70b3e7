/*
 * Displays one issue read-only in a modal window, with buttons to close or reopen it and to edit
 * it. CreateChildControls loads the issue by application and IssueId and shows an error when it is
 * not found. Otherwise it builds a two-column table where several rows hide themselves when their
 * source value is null. The close/reopen postback flips the issue's state according to the state
 * captured when the page was built, then closes the modal. The edit button links to
 * CreateOrEditIssuePage in edit mode.
 */
using System;
using System.Web;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using B = Privobex.Web.Controls.SimpleHtml.B;
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [ModalPage(Width = 700, Height = 500)]
    [CanonicalUrl("/issues/view")]
    [PageTitle("View Issue")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewIssues)]
    internal sealed class ViewIssuePage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Required, unlike on the edit page, so this page always refers to a single issue.
        /// </summary>
        [QueryStringArgument]
        public int IssueId { get; set; }

        public ApplicationId ApplicationId { get; set; }


        public static string BuildUrl(ApplicationId applicationId, int issueId)
        {
            return BuildUrlBase<ViewIssuePage>(
                applicationId,
                Arg("IssueId", issueId)
            );
        }

        protected override void CreateChildControls()
        {
            // Both the application id and the issue id are passed to the lookup; a null result
            // produces the error box and nothing else.
            var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
            if (issue == null)
            {
                this.ShowError("The associated issue was not found.");
                return;
            }

            bool canCloseOrReopen = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageIssues, null, this.ApplicationId);
            bool canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageIssues, null, this.ApplicationId);
            bool isClosed = issue.Closed_Indicator;
            bool isBuildMasterIssue = issue.BuildMasterIssue_Indicator;

            var ctlCloseOrReopen = new PostBackButtonLink
            {
                InnerText = isClosed ? "Re-open Issue" : "Close Issue",
                Visible = canCloseOrReopen
            };
            // The handler uses the isClosed value captured above, so it calls the opposite of the
            // state shown. For example, an issue shown as closed is reopened.
            ctlCloseOrReopen.Click += (s, e) =>
            {
                if (isClosed)
                    DB.Issues_ReopenIssue(this.ApplicationId, this.IssueId);
                else
                    DB.Issues_CloseIssue(this.ApplicationId, this.IssueId);

                this.CloseModalWindow(true);
            };

            var ctlEdit = new ButtonLink
            {
                Visible = canEdit,
                InnerText = "Edit Issue",
                Href = CreateOrEditIssuePage.BuildUrl(this.ApplicationId, issueId: this.IssueId)
            };

            // Closed issues get an information block and open ones a success block.
            var statusType = isClosed ? InfoBlockType.Information : InfoBlockType.Success;
            // Status text from an external tracker takes priority; only when it is null does the
            // text fall back to Closed or Open from Closed_Indicator.
            var statusText = issue.IssueTracker_IssueStatus_Text ?? (isClosed ? "Closed" : "Open");

            this.MainContent.Add(
                new StyledTable(
                    new StyledTableRow(new StyledTableCell(new B(issue.Title_Text)) { ColumnSpan = 2 }),
                    new StyledTableRow("Type", issue.Type_Text ?? "") { Visible = issue.Type_Text != null },
                    new StyledTableRow("Status", new InfoBlock(statusText, Util.ConcatNE(" on ", WUtil.FormatUtcDateTime(issue.ClosedOn_Date))) { BlockType = statusType, Solid = false }),
                    new StyledTableRow("Release", issue.Release_Name ?? "(no release)"),
                    new StyledTableRow("Created", WUtil.FormatFriendlyUserActionTime(issue.CreatedBy_User_Name, issue.CreatedOn_Date)),
                    new StyledTableRow("Issue Tracker ID", new A(issue.IssueTracker_IssueId_Text ?? "") { Target = "_blank", Href = issue.IssueTracker_IssueUrl_Text }) { Visible = issue.IssueTracker_IssueId_Text != null },
                    new StyledTableRow(new StyledTableCell(new B("Description")) { ColumnSpan = 2, Visible = issue.Description_Text != null }),
                    new StyledTableRow(new StyledTableCell(new LiteralControl(HttpUtility.HtmlEncode(issue.Description_Text ?? ""))) { ColumnSpan = 2, Visible = issue.Description_Text != null }),
                    new StyledTableRow(new StyledTableCell(new B("Operations")) { ColumnSpan = 2 }) { Visible = isBuildMasterIssue && (canCloseOrReopen || canEdit) },
                    new StyledTableRow(new StyledTableCell(new ActionButtonContainer(ctlCloseOrReopen, " ", ctlEdit)) { ColumnSpan = 2 }) { Visible = isBuildMasterIssue }
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Adds an error box holding the given content, followed by a close button; the caller
        /// returns right after, so no issue table is built.
        /// </summary>
        private void ShowError(params object[] content)
        {
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Error, new Div(content)),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
