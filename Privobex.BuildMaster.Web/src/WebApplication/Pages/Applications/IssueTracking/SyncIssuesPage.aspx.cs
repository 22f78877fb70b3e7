/*
 * Runs an issue sync for one application from a modal, for one active release or for all of them.
 * The release picker starts from the optional ReleaseNumber argument. A checkbox to also delete
 * issues created in BuildMaster is shown only when the user may manage the application. On
 * postback the button handler runs IssueTrackerIssueSynchronizer and sorts its logged messages
 * into error text and other text. If any error was logged, the modal stays open and shows both
 * texts; otherwise it closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.IssueTracking;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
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
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.IssueTracking
{
    [ModalPageAttribute(Width = 600, Height = 400)]
    [Tag("issue-tracking")]
    [ApplicationCanonicalUrl("/issues/sync")]
    [SecuredTaskRequired(SecuredTask.ApplicationManage)]
    [ApplicationNavigationCategoryAttribute(PrimaryApplicationNavigationCategory.Settings)]
    internal sealed class SyncIssuesPage : ApplicationSimplePageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }

        /// <summary>
        /// releaseNumber defaults to null, matching the optional ReleaseNumber query argument.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return BuildBaseUrl<SyncIssuesPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            this.Title = "Sync Issues";

            var ddlRelease = new ReleasePicker
            {
                ApplicationId = this.ApplicationId,
                OnlyActiveReleases = true,
                SelectedReleaseNumber = this.ReleaseNumber,
                AllowAllReleases = true,
                AllReleasesText = "Sync all releases"
            };

            var chkDeleteManuallyAdded = new SimpleCheckBox { Text = "Delete issues created in BuildMaster for selected release(s)" };
            // Computed once and used twice: to hide the options field, and inside the handler so
            // the checkbox only takes effect when the right is held.
            bool canDelete = WebUserContext.CanPerformTask(SecuredTask.ApplicationManage, applicationId: this.ApplicationId);

            var b = new PostBackButtonLink { InnerText = "Sync Issues" };
            b.Click += delegate
            {
                // Collects every message that isn't an error, so the errors can be shown together
                // with the rest of the sync log.
                var rubbishBuffer = new StringBuilder();
                var errorBuffer = new StringBuilder();
                // Deletion of BuildMaster-created issues needs both the permission and the ticked
                // checkbox; if either is false, those issues are left alone.
                var syncer = new IssueTrackerIssueSynchronizer
                {
                    DeleteBuildMasterIssues = canDelete && chkDeleteManuallyAdded.Checked
                };

                // Messages are split by level as they arrive: Error goes to errorBuffer, every
                // other level goes to rubbishBuffer.
                syncer.MessageLogged += (s2, e2) =>
                {
                    if (e2.Level == MessageLevel.Error)
                    {
                        errorBuffer.AppendLine(e2.Message);
                    }
                    else
                    {
                        rubbishBuffer.AppendLine(e2.Message);
                    }
                };

                var ar = DB.Applications_GetApplication(this.ApplicationId);
                // The application row is read again at click time, and an empty picker value is
                // passed as null instead of an empty string.
                syncer.SyncIssuesInApplication(ar, AH.NullIf(ddlRelease.SelectedValue, string.Empty));

                // Only errors decide the outcome; warnings or other messages alone still close the
                // modal.
                if (errorBuffer.Length > 0)
                {
                    // Both logs are shown, the non-error messages first, so the errors appear with
                    // the steps that preceded them.
                    this.MainContent.Add(
                        new InfoBox(
                            InfoBoxType.Error,
                            new Pre(rubbishBuffer.ToString()),
                            new Pre(errorBuffer.ToString())
                        )
                    );
                }
                else
                {
                    this.CloseModalWindow(true);
                }
            };

            // The options field stays in the layout when hidden, which keeps the checkbox
            // available to the click handler.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("Syncing issue tracker issues may take a few minutes to complete.")),
                new SlimFormField("Release number:", ddlRelease),
                new SlimFormField("Sync options:", new Div(chkDeleteManuallyAdded)) { Visible = canDelete },
                new ActionButtonContainer(b, new CloseModalButtonLink())
            );
        }
    }
}
