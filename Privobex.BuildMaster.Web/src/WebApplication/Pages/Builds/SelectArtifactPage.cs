/*
 * A modal picker offering three ways to add an artifact to a build: upload a zip file, attach a
 * package, or attach a container. Each option links to its own page and passes the same BuildId.
 * Access requires the ManageBuilds task scoped to the build's application.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds/select-artifact")]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageBuilds)]
    [PageTitle("Select Artifact Type")]
    internal sealed class SelectArtifactPage : BuildMasterSimplePage, ISecuredByApplication
    {
        public SelectArtifactPage()
        {
        }

        /// <summary>
        /// Produces this page's URL with BuildId as a query argument, for use by links that open
        /// this modal.
        /// </summary>
        internal static string BuildUrl(int buildId)
        {
            return HttpArgumentProvider.BuildUrl<SelectArtifactPage>(
                Arg(nameof(BuildId), buildId)
            );
        }

        [QueryStringArgument]
        public int BuildId { get; set; }

        /// <summary>
        /// The build is queried each time this is read; the result is null when no build has that
        /// id.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => DB.Builds_GetBuildById(this.BuildId)?.Application_Id;

        protected override void CreateChildControls()
        {
            // Each option is a link to a separate page for the same build, followed by a button
            // that closes the modal.
            this.MainContent.Add(
                new PickList(
                    new PickListItem(Applications.Builds.UploadArtifactPage.BuildUrl(this.BuildId), "Upload Artifact", "Upload a build artifact as a zip file."),
                    new PickListItem(Privobex.BuildMaster.WebApplication.Pages.Builds.AddPackagePage.BuildUrl(this.BuildId), "Attach Package", "Associates a package from an external package source to this build."),
                    new PickListItem(Privobex.BuildMaster.WebApplication.Pages.Builds.AddContainerPage.BuildUrl(this.BuildId), "Attach Container", "Associates a container from an external package source to this build.")
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
