/*
 * Builds the administrative edits landing page, which holds a breadcrumb back to the
 * administration overview, an information note and a two-column layout of grouped links.
 * CreateChildControls builds the whole control tree in one expression and calls the three
 * Create*Links helpers to fill it. Builds and artifacts go in the left column and configuration
 * files in the right. Each helper wraps a Div of ModalHyperLink items in an AdminLinkContainer.
 * Every link target comes from the static BuildUrl of one of the edit pages, so a route change
 * there needs no edit here.
 */
using System.Web.UI;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    /// <summary>
    /// Only holders of Manage_GlobalAdministration reach this page. The linked edit pages repeat
    /// that check on their own, except SelectBuildPage, which asks for Administer instead.
    /// </summary>
    [CanonicalUrl("/administration/edit")]
    [PageTitle("BuildMaster Administrative Edits")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class AdminEditOverviewPage : BuildMasterPage
    {
        /// <summary>
        /// The linked pages call BuildBaseUrl, but this page builds its URL through
        /// HttpArgumentProvider.BuildUrl with no arguments. It declares no query-string arguments.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<AdminEditOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            // The order of children sets the render order: the breadcrumb comes first, then the
            // container with the note and the columns. In the left Div the build links render
            // above the artifact links.
            this.MainContent.Add(
                new BreadcrumbBanner()
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl()},
                    "Administrative Edits"
                },
                new ContentContainer(
                    new InfoBox(InfoBoxType.Information, new P("This page is intended for advanced users only, and is designed only to be used when normal use of BuildMaster prevents modifications to certain statuses, scripts, etc.")),
                    new SHIM__TwoColumnContainer(
                        new Div(
                            this.CreateBuildLinks(),
                            this.CreateArtifactFileLinks()
                        ),
                        new Div(
                            this.CreateConfigurationFileLinks()
                        )
                    )
                )
            );
        }

        private AdminLinkContainer CreateConfigurationFileLinks()
        {
            return new AdminLinkContainer("Configuration Files",
                new Div(
                    new ModalHyperLink { InnerText = "Purge Configuration File", Href = PurgeConfigurationFilePage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Purge Configuration File Instance", Href = PurgeConfigurationFileInstancePage.BuildUrl() }
                )
                { Class = "links" }
            );
        }
        /// <summary>
        /// The "Upload Artifact" link opens SelectBuildPage, and that page hosts an
        /// UploadBuildArtifactPicker.
        /// </summary>
        private AdminLinkContainer CreateArtifactFileLinks()
        {
            return new AdminLinkContainer("Artifacts",
                new Div(
                    new ModalHyperLink { InnerText = "Upload Artifact", Href = SelectBuildPage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Purge Artifact", Href = PurgeBuildArtifactPage.BuildUrl() }
                )
                { Class = "links" }
            );
        }
        /// <summary>
        /// Two labels and page names differ: "Change Release Package Status" opens
        /// ChangeBuildStatusPage and "Purge Release Package" opens PurgeBuildPage. Trace a link by
        /// its page class, not by its text.
        /// </summary>
        private AdminLinkContainer CreateBuildLinks()
        {
            return new AdminLinkContainer("Builds & Releases",
                new Div(
                    new ModalHyperLink { InnerText = "Change Release Status", Href = ChangeReleaseStatusPage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Purge Release", Href = PurgeReleasePage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Change Release Package Status", Href = ChangeBuildStatusPage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Purge Release Package", Href = PurgeBuildPage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Change Promotion Status", Href = ChangePromotionStatusPage.BuildUrl() },
                    new ModalHyperLink { InnerText = "Change Execution Status", Href = ChangeExecutionStatusPage.BuildUrl() }
                )
                { Class = "links" }
            );
        }
    }
}
