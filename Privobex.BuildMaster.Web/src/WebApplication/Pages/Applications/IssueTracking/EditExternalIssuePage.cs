/*
 * Shows a modal form for an issue that was synchronized from an external tracker, where the user
 * may change only its release and the builds it was opened and closed in. When child controls are
 * created, the issue is loaded by application id and issue id. If no issue comes back, an error
 * box with a Close button is shown instead of the form. Otherwise the release picker drives both
 * build pickers. The save button's click handler writes the three picker values through the issue
 * update call and then closes the modal, passing true.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.PageComponents;
using Privobex.BuildMaster.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.DataEntryControls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleLists;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [Tag("issue-tracking")]
    [SecuredTaskRequired(SecuredTask.IssueTracking_ManageIssues)]
    [ApplicationCanonicalUrl("/issues/edit-external")]
    [ApplicationNavigationCategory(Controls.CoreLayout.PrimaryApplicationNavigationCategory.Settings)]
    [PageTitle("Edit External Issue")]
    [ModalPage(Width = 650, Height = 400)]
    internal sealed class EditExternalIssuePage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Bound from the query string under the name "IssueId". BuildUrl writes the same argument
        /// name, so the two must stay in step.
        /// </summary>
        [QueryStringArgument]
        public int IssueId { get; set; }

        /// <summary>
        /// For example, application 3 and issue 12 give this page's base URL for application 3 with
        /// an IssueId argument of 12.
        /// </summary>
        public static string BuildUrl(int applicationId, int issueId)
        {
            return BuildBaseUrl<EditExternalIssuePage>(applicationId, Arg("IssueId", issueId));
        }

        protected override void CreateChildControls()
        {
            var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
            // Returning here stops control creation after the error box, so no pickers, fields or
            // save button are added for a missing issue.
            if (issue == null)
            {
                this.ShowError("The specified issue could not be found.");
                return;
            }

            // The picker starts on the issue's stored release. It offers only active releases plus
            // an extra entry labelled "(unassigned)".
            var ddlReleases = new ReleasePicker
            {
                ApplicationId = this.ApplicationId,
                SelectedReleaseNumber = issue.Release_Number,
                OnlyActiveReleases = true,
                AllowAllReleases = true,
                AllReleasesText = "(unassigned)"
            };
            // Both build pickers take their release from ddlReleases through ReleaseNumberControl.
            // Each starts at the issue's stored original opened or closed build number.
            var ddlOpenedInBuild = new BuildPicker { ApplicationId = this.ApplicationId, ReleaseNumberControl = ddlReleases, BuildNumber = issue.OpenedOn_Original_Build_Number };
            var ddlClosedInBuild = new BuildPicker { ApplicationId = this.ApplicationId, ReleaseNumberControl = ddlReleases, BuildNumber = issue.ClosedOn_Original_Build_Number };

            var btnEdit = new PostBackButtonLink { InnerText = "Save Issue" };
            // The handler closes over the loaded issue and the three pickers, so the update uses
            // the ids read on this request together with the posted picker values.
            btnEdit.Click += (s, e) =>
            {
                // Only the release and the two build picker values come from the form; every other
                // optional argument is passed as null. The picker's posted value is its
                // SelectedValue; "(unassigned)" posts an empty one, passed as null, which keeps the
                // stored release.
                DB.Issues_UpdateIssue(issue.Application_Id, issue.Issue_Id, AH.NullIf(ddlReleases.SelectedValue, string.Empty), null, null, null, null, null, null, null, ddlOpenedInBuild.BuildNumber, ddlClosedInBuild.BuildNumber);
                // This runs only after the update call returns; if the update throws, the modal is
                // not closed.
                this.CloseModalWindow(true);
            };

            // Title, description and status are shown read-only. A null description shows "N/A",
            // and status reads "Closed" only when Closed_Indicator equals YNIndicator.Yes.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("This issue was synchronized from an external issue tracker, therefore edit options are limited.")),
                new SlimFormField("Release:", ddlReleases),
                new SlimFormField("Issue title:", new Div(issue.Title_Text)),
                new SlimFormField("Issue description:", new Div(issue.Description_Text ?? "N/A")),
                new SlimFormField("Status:", issue.Closed_Indicator == YNIndicator.Yes ? "Closed" : "Open"),
                new SlimFormField("First synced in package:", ddlOpenedInBuild),
                new SlimFormField("First closed in package:", ddlClosedInBuild),
                new ActionButtonContainer(btnEdit, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Wraps whatever content it is given in a Div inside an error InfoBox and adds a Close
        /// button; here it is used for the missing-issue case.
        /// </summary>
        private void ShowError(params object[] content)
        {
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Error, new Div(content)),
                new ActionButtonContainer(new CloseModalButtonLink { InnerText = "Close" })
            );
        }
    }
}
