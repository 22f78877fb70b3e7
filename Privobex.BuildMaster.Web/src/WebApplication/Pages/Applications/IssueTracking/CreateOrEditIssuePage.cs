/*
 * Creates a new issue for an application or edits an existing one, choosing the mode by whether an
 * issue id arrives in the query string. Privilege validation uses the same id to pick the create
 * or edit task. CreateChildControls builds the form controls and wires the submit handler. When
 * editing, it then loads the stored issue into those controls before adding them to the page. Any
 * failed check shows an error box with only a close button in place of the form. Submitting writes
 * through the database layer and closes the modal, refreshing the parent page.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [ModalPage(Width = 650, Height = 400)]
    [Tag("issue-tracking")]
    [ApplicationCanonicalUrl("/issues/edit")]
    [ApplicationNavigationCategory(Controls.CoreLayout.PrimaryApplicationNavigationCategory.Settings)]
    internal sealed class CreateOrEditIssuePage : ApplicationSimplePageBase, IPrivilegesValidator
    {
        /// <summary>
        /// ReleaseNumber and BuildNumber only seed the pickers' initial selection; when an issue is
        /// edited, the stored values replace them.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? IssueId { get; set; }

        /// <summary>
        /// The argument names match the property names, so the query-string binding can fill those
        /// properties back in when the URL is opened.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null, string buildNumber = null, int? issueId = null)
        {
            return BuildBaseUrl<CreateOrEditIssuePage>(applicationId, Arg("ReleaseNumber", releaseNumber), Arg("BuildNumber", buildNumber), Arg("IssueId", issueId));
        }

        protected override void CreateChildControls()
        {
            this.Title = this.IssueId == null ? "Create Issue" : "Edit Issue";

            var app = DB.Applications_GetApplication(this.ApplicationId).Applications_Extended.First();
            // This application setting is checked only when creating; editing an existing issue is
            // not blocked by it.
            if (!this.IssueId.HasValue && !app.IssueTracking_AllowBuildMasterIssues_Indicator)
            {
                this.ShowError("This application does not allow creating BuildMaster issues.");
                return;
            }

            var txtType = new ValidatingTextBox() { AutoCompleteValues = new[] { "Bug", "Feature", "Task" } };
            var txtTitle = new ValidatingTextBox() { Required = true };
            var txtDescription = new ValidatingTextBox() { TextMode = TextBoxMode.MultiLine, Rows = 6 };
            // AllowAllReleases with the "(unassigned)" entry lets an issue be saved without a
            // release.
            var ctlRelease = new ReleasePicker() { ApplicationId = this.ApplicationId, SelectedReleaseNumber = this.ReleaseNumber, OnlyActiveReleases = true, AllowAllReleases = true, AllReleasesText = "(unassigned)" };
            var chkClosed = new SimpleCheckBox { Text = "Closed" };
            // The build picker takes its release from ctlRelease through ReleaseNumberControl
            // rather than from a fixed release number.
            var ddlOpenedInBuild = new BuildPicker() { ApplicationId = this.ApplicationId, ReleaseNumberControl = ctlRelease, BuildNumber = this.BuildNumber };

            var btnSubmit = new PostBackButtonLink
            {
                InnerText = this.IssueId == null ? "Create Issue" : "Save Issue"
            };
            // The handler reads the control values at postback time, so it sees whatever the user
            // entered, not the values loaded below.
            btnSubmit.Click += (s, e) =>
            {
                if (this.IssueId != null)
                {
                    DB.Issues_UpdateIssue(
                        this.ApplicationId,
                        this.IssueId,
                        ctlRelease.SelectedValue,
                        txtType.Text,
                        txtTitle.Text,
                        txtDescription.Text,
                        chkClosed.Checked,
                        null,
                        null,
                        null,
                        ddlOpenedInBuild.BuildNumber,
                        null
                    );
                }
                else
                {
                    DB.Issues_CreateIssue(
                        this.ApplicationId,
                        ctlRelease.SelectedValue,
                        txtType.Text,
                        txtTitle.Text,
                        txtDescription.Text,
                        chkClosed.Checked,
                        ddlOpenedInBuild.BuildNumber
                    );
                }

                // The modal closes after either the update or the create, and the parent page is
                // refreshed so it can show the change.
                this.CloseModalWindow(refreshParent: true);
            };

            // Loading runs after the controls exist, so the stored release and build overwrite the
            // query-string seeds set above.
            if (this.IssueId != null)
            {
                var issue = DB.Issues_GetIssue(this.ApplicationId, this.IssueId);
                if (issue == null)
                {
                    this.ShowError("The specified issue could not be found.");
                    return;
                }
                // Only issues created in BuildMaster can be edited here; issues synchronized from
                // an external tracker stop at this error.
                if (!issue.BuildMasterIssue_Indicator)
                {
                    this.ShowError("Issues synchronized from an external issue tracker cannot be edited.");
                    return;
                }

                ctlRelease.SelectedReleaseNumber = issue.Release_Number;
                txtType.Text = issue.Type_Text;
                txtTitle.Text = issue.Title_Text;
                txtDescription.Text = issue.Description_Text;
                chkClosed.Checked = issue.Closed_Indicator;
                ddlOpenedInBuild.BuildNumber = issue.OpenedOn_Original_Build_Number;
            }

            // The Status field shows only to users with the edit-issue privilege. When it is
            // hidden, chkClosed keeps its default or loaded value, and that value is still sent on
            // submit.
            this.MainContent.Add(
                new SlimFormField("Release:", ctlRelease),
                        new SlimFormField("Type:", txtType) { HelpText = "The type of the issue is typically Bug, Feature, or Task, but may be any value. This field is used primarily for filtering purposes." },
                        new SlimFormField("Issue title:", txtTitle),
                        new SlimFormField("Issue description:", txtDescription),
                        new SlimFormField("Status:", chkClosed) { Visible = WebUserContext.CanPerformTask(SecuredTask.IssueTracking_EditIssue, applicationId: this.ApplicationId) },
                        new SlimFormField("Opened in package:", ddlOpenedInBuild),
                        new ActionButtonContainer(
                            btnSubmit,
                            new CloseModalButtonLink()
                        )
            );
        }

        /// <summary>
        /// ShowError is called in place of building the form, so the page holds just the error and
        /// a Close button.
        /// </summary>
        private void ShowError(params object[] content)
        {
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Error,
                    new Div(content)
                ),
                new ActionButtonContainer(new CloseModalButtonLink() { InnerText = "Close" })
            );
        }

        /// <summary>
        /// With no IssueId the create privilege is required, otherwise the edit privilege. This
        /// matches the mode that CreateChildControls chooses from the same property.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.IssueId == null)
                WebUserContext.ValidatePrivileges(SecuredTask.Issue_Create, applicationId: this.ApplicationId);
            else
                WebUserContext.ValidatePrivileges(SecuredTask.IssueTracking_EditIssue, applicationId: this.ApplicationId);
        }
    }
}
