/*
 * Shows a modal that confirms and performs the deletion of one issue, whose id comes from the
 * IssueId query-string argument that BuildUrl writes. CreateChildControls loads the issue, and
 * only issues with BuildMasterIssue_Indicator set get a delete button. Other issues get an error
 * box with only a close link. Clicking delete removes the issue from the database and closes the
 * modal with true.
 */
using System;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [ModalPage(Width =500, Height=200)]
    [Tag("issue-tracking")]
    [ApplicationCanonicalUrl("/issues/delete")]
    [SecuredTaskRequired(SecuredTask.ApplicationManage)]
    [ApplicationNavigationCategoryAttribute(PrimaryApplicationNavigationCategory.Settings)]
    internal sealed class DeleteIssuePage : ApplicationPageBase
    {
        /// <summary>
        /// Filled from the query string, so it is available again on the postback when the delete
        /// handler runs.
        /// </summary>
        [QueryStringArgument]
        public int IssueId { get; set; }

        /// <summary>
        /// Builds this page's link for an application, adding IssueId as the query argument the
        /// property above is read from.
        /// </summary>
        public static string BuildUrl(int applicationId, int issueId)
        {
            return BuildBaseUrl<DeleteIssuePage>(applicationId, Arg("IssueId", issueId));
        }

        protected override void CreateChildControls()
        {
            var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
            // An issue that can't be loaded stops the page with an exception instead of showing an
            // empty dialog.
            if (issue == null)
                throw new InvalidOperationException("Issue does not exist.");

            this.Title = "Delete Issue";

            // Issues without the indicator are treated as external ones that only a sync may
            // remove, so no delete action is offered for them.
            if (!issue.BuildMasterIssue_Indicator)
            {
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Error, new P("External issues cannot be deleted. Perform a \"Sync Now\" operation if they have been deleted in the external issue tracker to delete them.")),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
            }
            else
            {
                // The button text reuses Title, so Title must be set before this line.
                var b = new PostBackButtonLink { InnerText = this.Title };
                b.Click += delegate
                {
                    // Uses the ids from the page properties rather than the loaded row, so the
                    // delete acts on the same query-string values.
                    DB.Issues_DeleteIssue(this.ApplicationId, this.IssueId);
                    this.CloseModalWindow(true);
                };

                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Warning, new P("Are you sure you want to delete this issue? This cannot be undone.")),
                    new ActionButtonContainer(b, new CloseModalButtonLink())
                );
            }
        }
    }
}
