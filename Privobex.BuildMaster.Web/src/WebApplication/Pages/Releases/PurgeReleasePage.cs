/*
 * Shows a modal confirmation for purging one release and does the purge when the user confirms.
 * The release comes from the inherited ReleaseModel. The page builds a warning that links to the
 * cancel page as an alternative, then a red button whose asynchronous click handler purges the
 * release data and closes the modal, sending the user to the application overview. Access requires
 * the DeleteRelease secured task.
 */
using System;
using System.Web;
using System.Web.Security;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Releases
{
    [ModalPage]
    [CanonicalUrl("/releases/purge")]
    [SecuredTaskRequired(BuildMasterSecuredTask.DeleteRelease)]
    internal sealed class PurgeReleasePage : ReleasePage
    {
        public static string BuildUrl(int releaseId) => HttpArgumentProvider.BuildUrl<PurgeReleasePage>(Arg("ReleaseId", releaseId));

        protected override void CreateChildControls()
        {
            var release = this.ReleaseModel.Release;
            // When no release was resolved, the page adds no title, warning or buttons, so the
            // modal is empty.
            if (release == null)
                return;

            this.Title = "Purge Release " + release.Release_Name;

            var btnPurgeRelease = new PostBackButtonLink
            {
                InnerText = "Purge Release " + release.Release_Name,
                Class = "button solid red",
                ClickAsync = async () =>
                {
                    // The purge is keyed by application id and release number, not release id. The
                    // modal closes only after the awaited purge finishes, so if the purge throws,
                    // the close call is never reached.
                    await new DB.Context(false).Releases_PurgeReleaseDataAsync(release.Application_Id, release.Release_Number);
                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(release.Application_Id));
                }
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging a release will remove all associated data including change scripts, artifacts, etc. This cannot be undone."),
                    new P("If you wish to keep historical data for this release, you may ", new A(CancelReleasePage.BuildUrl(release.Release_Id), "cancel it"), " instead.")
                ),
                new ActionButtonContainer(
                    btnPurgeRelease,
                    new CloseModalButtonLink { InnerText = "Cancel" }
                )
            );
        }
    }
}
