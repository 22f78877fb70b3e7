/*
 * Shows a modal form that creates a new issue for an application, or edits an existing one when an
 * IssueId is in the query string. CreateChildControls builds the input controls and wires the save
 * handler. In edit mode it then loads the issue, fills the controls from it, and finally adds them
 * to the page. Any early exit shows an error box through ShowError instead of the form. On save,
 * the handler turns the picked release number into a release id, calls the create or update data
 * method, and closes the modal window.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues
{
    [ModalPage(Width = 650, Height = 400)]
    [CanonicalUrl("/issues/edit")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Settings)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageIssues)]
    internal sealed class CreateOrEditIssuePage : BuildMasterSimplePage, IApplicationHandler
    {
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? IssueId { get; set; }

        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Arguments left at their defaults are passed as null; with issueId null the page opens in
        /// create mode.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, string releaseNumber = null, string buildNumber = null, int? issueId = null)
        {
            return BuildUrlBase<CreateOrEditIssuePage>(
                applicationId,
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber),
                Arg("IssueId", issueId)
            );
        }

        protected override void CreateChildControls()
        {
            this.Title = IssueId == null ? "Create Issue" : "Edit Issue";

            // Falls back to a new default configuration when TryCreate returns null, so the
            // AllowBuildMasterIssues check below always has an object to read.
            var config = ApplicationConfiguration.TryCreate(ApplicationCache.GetApplication(this.ApplicationId)) ?? new ApplicationConfiguration();

            // Only creation is blocked by this application setting; editing an existing issue goes
            // ahead even when AllowBuildMasterIssues is false.
            if (IssueId == null && !config.AllowBuildMasterIssues)
            {
                this.ShowError("This application does not allow creating BuildMaster issues.");
                return;
            }

            // The autocomplete list only offers suggestions; any text typed in is saved as the
            // type.
            var txtType = new ValidatingTextBox
            {
                AutoCompleteValues = new[] { "Bug", "Feature", "Task" }
            };
            var txtTitle = new ValidatingTextBox
            {
                Required = true
            };
            var txtDescription = new ValidatingTextBox
            {
                TextMode = TextBoxMode.MultiLine,
                Rows = 6
            };
            // The starting selection comes from the ReleaseNumber query argument, and edit mode
            // replaces it with the issue's own release further down.
            var ctlRelease = new ReleasePicker
            {
                ApplicationId = this.ApplicationId.Id,
                SelectedReleaseNumber = this.ReleaseNumber,
                OnlyActiveReleases = true,
                AllowAllReleases = true,
                AllReleasesText = "(unassigned)"
            };
            var chkClosed = new SimpleCheckBox { Text = "Closed" };

            var ctlSave = new PostBackButtonLink
            {
                InnerText = IssueId == null ? "Create Issue" : "Save Issue"
            };
            // An empty release selection is saved as a null release id, and a release number that
            // Releases_GetReleaseSlim cannot find also becomes null through the ?. operator. Both
            // branches resolve the release the same way and differ only in whether IssueId is
            // passed.
            ctlSave.Click += (s, e) =>
            {
                if (IssueId != null) 
                {
                    DB.Issues_UpdateIssue(
                        this.ApplicationId,
                        IssueId,
                        string.IsNullOrEmpty(ctlRelease.SelectedValue) ? null : DB.Releases_GetReleaseSlim(this.ApplicationId, ctlRelease.SelectedValue)?.Release_Id,
                        txtType.Text,
                        txtTitle.Text,
                        txtDescription.Text,
                        chkClosed.Checked,
                        null,
                        null);
                }
                else
                {
                    DB.Issues_CreateIssue(
                        this.ApplicationId,
                        string.IsNullOrEmpty(ctlRelease.SelectedValue) ? null : DB.Releases_GetReleaseSlim(this.ApplicationId, ctlRelease.SelectedValue)?.Release_Id,
                        txtType.Text,
                        txtTitle.Text,
                        txtDescription.Text,
                        chkClosed.Checked);
                }                

                // Runs after either database call, so the modal closes only once the create or
                // update has returned.
                this.CloseModalWindow(true);
            };

            // In edit mode the page stops before adding the form when the issue is missing or did
            // not originate in BuildMaster, so only the error box is shown.
            if (IssueId != null)
            {
                var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
                if (issue == null)
                {
                    this.ShowError("The specified issue could not be found.");
                    return;
                }
                else if (!issue.BuildMasterIssue_Indicator)
                {
                    this.ShowError("Issues synchronized from an external issue tracker cannot be edited.");
                    return;
                }

                // Copies the stored values into the controls, overriding the release chosen from
                // the query string.
                ctlRelease.SelectedReleaseNumber = issue.Release_Number;
                txtType.Text = issue.Type_Text;
                txtTitle.Text = issue.Title_Text;
                txtDescription.Text = issue.Description_Text;
                chkClosed.Checked = issue.Closed_Indicator;
            }

            // The fields are added in display order, with the save and close buttons last. The
            // Status row is shown only when the current user has ManageIssues for this
            // application.
            this.MainContent.Add(
                new SlimFormField("Release:", ctlRelease),
                new SlimFormField("Type:", txtType)
                {
                    HelpText = "The type of the issue is typically Bug, Feature, or Task, but may be any value. This field is used primarily for filtering purposes."
                },
                new SlimFormField("Issue title:", txtTitle),
                new SlimFormField("Issue description:", txtDescription),
                new SlimFormField("Status:", chkClosed)
                {
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageIssues, null, this.ApplicationId)
                },
                new ActionButtonContainer(ctlSave, new CloseModalButtonLink())
            );
        }
        /// <summary>
        /// Adds an error box holding the given content, followed by a Close button; every caller
        /// returns straight afterwards, so the form never appears alongside it.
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
