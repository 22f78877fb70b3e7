/*
 * Shows a modal confirmation page that deletes one named artifact of a build, which the warning
 * text says removes it from both the database and the file system. The build row is loaded only
 * for the title and the return URL. The artifact itself is looked up again by build ID and name
 * when the button is clicked. After the click, the modal closes and navigates to the build's
 * overview page.
 */
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [ModalPage, CanonicalUrl("/builds/purge-artifact"), SecuredTaskRequired(BuildMasterSecuredTask.EditBuilds)]
    internal sealed class PurgeArtifactPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }
        [QueryStringArgument]
        public string ArtifactName { get; set; }

        public static string BuildUrl(int buildId, string artifactName) => HttpArgumentProvider.BuildUrl<PurgeArtifactPage>(Arg("BuildId", buildId), Arg("ArtifactName", artifactName));

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildById(BuildId);
            this.Title = "Purge " + build.Application_Name + " " + build.Release_Name + " Build " + build.Build_Number + " Artifact " + this.ArtifactName;

            var purgeButton = new PostBackButtonLink
            {
                InnerText = "Purge Artifact",
                Class = "button solid red"
            };
            purgeButton.Click += (s, e) =>
            {
                // The lookup happens at click time, so an artifact that no longer exists yields
                // null and the delete is skipped without error.
                var artifact = Artifact.GetArtifact(this.BuildId, this.ArtifactName);
                if (artifact != null)
                    artifact.Delete();

                // The build loaded during rendering supplies the overview URL to return to.
                this.CloseModalWindow(BuildOverviewPage.BuildUrl(build));
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging this artifact will remove it from the BuildMaster database and from the file system.")
                ),
                new ActionButtonContainer(
                    purgeButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
