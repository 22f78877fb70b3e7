/*
 * Shows a modal confirmation page that marks one build, chosen by the BuildId query argument, as
 * deployed. The build row is loaded lazily once. The application-scoped security check and the
 * page rendering share that one loaded record. Clicking the button records the deployment, starts
 * the event listener dispatcher executer, and then closes the modal.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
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
    [ModalPage, CanonicalUrl("/builds/release-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.DeployBuild)]
    internal sealed class DeployBuildPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// The lookup is deferred because the constructor runs before BuildId is bound from the
        /// query string, so reading it there would always give 0.
        /// </summary>
        private readonly Lazy<Builds_Extended> getBuild;

        public DeployBuildPage()
        {
            this.getBuild = new Lazy<Builds_Extended>(() => DB.Builds_GetBuildById(this.BuildId));
        }

        [QueryStringArgument]
        public int BuildId { get; set; }

        /// <summary>
        /// The null-conditional yields a null application ID when no build matched the requested
        /// ID.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getBuild.Value?.Application_Id;
        public static string BuildUrl(int buildId) => HttpArgumentProvider.BuildUrl<DeployBuildPage>(Arg("BuildId", buildId));

        protected override void CreateChildControls()
        {
            var build = this.getBuild.Value;
            this.Title = "Mark Build " + build.Build_Number + " as Deployed";

            var deployButton = new PostBackButtonLink
            {
                InnerText = "Deploy Build"
            };
            deployButton.Click += (s, e) =>
            {
                // The handler captures the build loaded at render time, so the ID deployed is the
                // one named in the dialog title.
                DB.Builds_DeployBuild(build.Build_Id);

                // The executer is started by name only after the deployment has been written to
                // the database.
                ServiceUtil.RunExecuter("Event Listener Dispatcher");

                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Are you sure you want to mark build " + build.Build_Number + " as deployed?"),
                    new P("You will not be able to create a new build for this release once it is deployed unless its release status is changed back to active. However, you will still be able to re-execute existing promotions to roll back to a previous version.")
                ),
                new ActionButtonContainer(
                    deployButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
