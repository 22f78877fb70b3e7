/*
 * Renders a modal that purges one named artifact of one build, both taken from query arguments.
 * The build is read for the title and for the overview URL the modal returns to. The red Purge
 * Artifact postback looks up the artifact by build id and name and deletes it.
 */
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [CanonicalUrl("/builds/purge-artifact")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PurgeBuildData)]
    internal sealed class PurgeArtifactPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        [QueryStringArgument]
        public string ArtifactName { get; set; }

        /// <summary>
        /// Both arguments go into the URL, and the page reads them back through its BuildId and
        /// ArtifactName properties.
        /// </summary>
        public static string BuildUrl(int buildId, string artifactName)
        {
            return BuildUrl<PurgeArtifactPage>(Arg(nameof(BuildId), buildId), Arg(nameof(ArtifactName), artifactName));
        }

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildSlimById(this.BuildId);
            this.Title = $"Purge {build.Application_Name} {build.Release_Name} Build {build.Build_Number} Artifact {this.ArtifactName}";

            var btnPurge = new PostBackButtonLink
            {
                InnerText = "Purge Artifact",
                Class = "button solid red"
            };
            btnPurge.Click += (s, e) =>
            {
                // When no artifact matches, the null-conditional skips Delete, and the modal still
                // closes to the build overview.
                Artifact.GetArtifact(this.BuildId, this.ArtifactName)?.Delete();
                this.CloseModalWindow(BuildOverviewPage.BuildUrl(build));
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging this artifact will remove it from the BuildMaster database and from the file system.")
                ),
                new ActionButtonContainer(
                    btnPurge,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
