/*
 * Shows a modal page that moves a cancelled release back to active status. On load it fetches the
 * release and rejects one that is missing or not cancelled. It then shows an explanation and a
 * restore button whose postback handler un-cancels the release and closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ModalPage]
    [Tag("releases")]
    [ApplicationCanonicalUrl("/releases/restore-release")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageReleases)]
    internal sealed class RestoreReleasePage : ReleasePageBase
    {
        /// <summary>
        /// Adds the release number as the ReleaseNumber argument to the application-based page URL.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber)
        {
            return BuildBaseUrl<RestoreReleasePage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            var release = DB.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber);
            // Throwing here stops rendering, so a stale link to a missing or active release fails
            // instead of offering a restore.
            if (release == null)
                throw new InvalidOperationException("No release to restore.");
            if (release.ReleaseStatus_Name != ReleaseStatus.Cancelled)
                throw new InvalidOperationException("Cannot restore a release that is not canceled.");

            var app = DB.Applications_GetApplication(this.ApplicationId).Applications_Extended.First();

            this.Title = "Restore Release " + release.Release_Name;

            var infobox = new InfoBox(InfoBoxType.Information, new P(string.Format("Restoring release {0} will restore the release to active status.", release.Release_Name)));
            this.MainContent.Add(infobox);

            var btnRestore = new PostBackButtonLink { InnerText = "Restore Release " + this.ReleaseNumber };
            btnRestore.Click += (s, e) =>
                {
                    // Runs only when the button posts back, not when the page first renders.
                    DB.Releases_UnCancelRelease(this.ApplicationId, this.ReleaseNumber);
                    CloseModalWindow(true);
                };

            // The second button closes the modal without changing the release.
            this.MainContent.Add(
                new ActionButtonContainer(btnRestore, new CloseModalButtonLink())
            );
        }
    }
}
