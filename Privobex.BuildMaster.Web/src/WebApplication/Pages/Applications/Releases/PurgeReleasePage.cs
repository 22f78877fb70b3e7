/*
 * Renders a modal confirmation page for purging one release, open only to users allowed to modify
 * releases. It shows a warning, a purge button and a Cancel button. Clicking purge calls the
 * database purge for the current application and release number, then closes the modal and sends
 * the user to the application overview.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ApplicationCanonicalUrl("/releases/purge")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyReleases)]
    [Tag("releases")]
    internal sealed class PurgeReleasePage : ReleasePageBase
    {
        public static string BuildUrl(int applicationId, string releaseNumber)
        {
            // Other pages call this to link here; the release number is attached as the
            // ReleaseNumber argument.
            return BuildBaseUrl<PurgeReleasePage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            // Stop early when no release was resolved, because the title and button text below
            // read Release_Name.
            if (this.Release == null)
                throw new InvalidOperationException("No release to purge.");

            this.Title = "Purge Release " + this.Release.Release_Name;

            var purgeButton = new PostBackButtonLink
            {
                InnerText = "Purge Release " + this.Release.Release_Name,
                Class = "button solid red"
            };
            // The purge runs only when this button posts back, not when the page loads.
            purgeButton.Click += (s, e) =>
            {
                DB.Releases_PurgeReleaseData(this.ApplicationId, this.ReleaseNumber);
                // Sends the user to the application overview rather than back to the purged
                // release.
                this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(this.ApplicationId));
            };

            // The warning points to cancelling the release as the alternative that keeps its
            // historical data.
            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging a release will remove all associated data including change scripts, artifacts, etc. This cannot be undone."),
                    new P("If you wish to keep historical data for this release, you may ", new A(CancelReleasePage.BuildUrl(this.ApplicationId, this.ReleaseNumber), "cancel it"), " instead.")
                ),
                new ActionButtonContainer(
                    purgeButton,
                    new CloseModalButtonLink
                    {
                        InnerText = "Cancel"
                    }
                )
            );
        }
    }
}
