/*
 * Renders a modal that purges the stored data of one build, named by its BuildId query argument.
 * The build is read for its number and its application id. The red Purge Build postback purges the
 * data and then closes the modal toward an overview page.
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
    [CanonicalUrl("/builds/purge")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PurgeBuildData)]
    internal sealed class PurgeBuildPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId)
        {
            return BuildUrl<PurgeBuildPage>(Arg(nameof(BuildId), buildId));
        }

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildSlimById(this.BuildId);
            this.Title = "Purge Build " + build.Build_Number;

            var btnPurge = new PostBackButtonLink
            {
                InnerText = "Purge Build",
                Class = "button solid red"
            };
            btnPurge.Click += (s, e) =>
            {
                // Uses the id of the build read at render time. The application id was also read
                // before this call, so it is still at hand for choosing where to go afterwards.
                DB.Builds_PurgeBuildData(build.Build_Id);

                // A build with an application id returns to that application's overview. A build
                // without one falls back to the BuildMaster overview.
                if (build.Application_Id.HasValue)
                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(build.Application_Id.Value));
                else
                    this.CloseModalWindow(BuildMasterOverviewPage.BuildUrl());
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging this build will remove all historical data for this build. This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnPurge,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
