/*
 * Renders a modal confirmation for marking one build, chosen by its BuildId query argument, as
 * deployed. The build is read once while the controls are built, which supplies the number for the
 * title and the warning. The Deploy Build postback then records the deployment, calls the executer
 * named "Event Listener Dispatcher" and closes the modal.
 */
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
    [CanonicalUrl("/builds/release-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.DeployBuild)]
    internal sealed class DeployBuildPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        /// <summary>
        /// Produces this page's URL with the build id as the BuildId query argument, which is the
        /// property the page reads back when it loads.
        /// </summary>
        public static string BuildUrl(int buildId)
        {
            return BuildUrl<DeployBuildPage>(Arg(nameof(BuildId), buildId));
        }

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildSlimById(this.BuildId);
            this.Title = "Mark Build " + build.Build_Number + " as Deployed";

            var deployButton = new PostBackButtonLink
            {
                InnerText = "Deploy Build"
            };
            deployButton.Click += (s, e) =>
            {
                // Uses the id of the build read at render time. The executer runs only after the
                // deployment write returns, so an exception from that write leaves the modal open.
                DB.Builds_DeployBuild(build.Build_Id);
                ServiceUtil.RunExecuter("Event Listener Dispatcher");
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P("Are you sure you want to mark build " + build.Build_Number + " as deployed?"),
                    new P("You will not be able to create a new build for this release once it is deployed unless " +
                        "its release status is changed back to active. However, you will still be able to re-execute " +
                        "existing promotions to roll back to a previous version.")
                ),
                new ActionButtonContainer(
                    deployButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
