/*
 * Shows a modal form to cancel an active release: it collects a reason and, on postback, cancels
 * the release through the database, then closes the modal. The controls are built in
 * CreateChildControls. The Cancel button's click handler reads the reason box that is built
 * alongside it. A purge link is shown only to users allowed to purge releases.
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
using Privobex.Web.Startup;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ModalPage]
    [Tag("releases")]
    [ApplicationCanonicalUrl("/releases/cancel-release")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReleaseManage)]
    internal sealed class CancelReleasePage : ReleasePageBase
    {
        /// <summary>
        /// Passes the release number to the base URL builder for this page type as the
        /// ReleaseNumber argument.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber)
        {
            return BuildBaseUrl<CancelReleasePage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            // Throws before any control is built, so the form never renders for a missing or
            // non-active release.
            if (this.Release == null)
                throw new InvalidOperationException("No release to cancel.");
            if (this.Release.ReleaseStatus_Name != ReleaseStatus.Active)
                throw new InvalidOperationException("Cannot cancel a release that is not active.");

            this.Title = "Cancel Release " + this.Release.Release_Name;

            // Multi-line reason box, limited to 500 characters.
            var txtReason = new ValidatingTextBox
            {
                Rows = 5,
                TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine,
                DefaultText = "Unspecified",
                MaxLength = 500
            };

            var btnCancel = new PostBackButtonLink { InnerText = "Cancel Release " + this.Release.Release_Name, Class = "button solid orange" };
            // The handler captures txtReason, so it reads the reason text when the click event
            // fires on postback. It cancels first and then closes the modal, passing true.
            btnCancel.Click += (s, e) =>
                {
                    DB.Releases_CancelRelease(ApplicationId, this.ReleaseNumber, txtReason.Text);
                    CloseModalWindow(true);
                };

            // The change-script notice is visible only when the change-script query returns at
            // least one item.
            this.MainContent.Add(
                new SlimFormField("Cancellation reason:", txtReason),
                new InfoBox(InfoBoxType.Information, new P("Change scripts and configuration files for this release will remain active and will be deployed with your next release unless you explicitly delete them.")) { Visible = DB.DatabaseChangeScripts_GetChangeScripts(ApplicationId, this.ReleaseNumber, YN.No, 1).Any() },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(new ButtonLink(PurgeReleasePage.BuildUrl(this.ApplicationId, this.ReleaseNumber), "Purge Release...") { Class = "button solid red" }) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PurgeRelease) },
                    btnCancel,
                    new CloseModalButtonLink { InnerText = "Keep Active" }
                )
            );
        }
    }
}
