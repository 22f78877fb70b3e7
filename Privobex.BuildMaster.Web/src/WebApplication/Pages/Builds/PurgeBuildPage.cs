/*
 * Shows a modal confirmation page that purges all historical data for one build. The build row is
 * read while the page is built, so its application ID is still in hand after the purge for
 * choosing where to navigate next.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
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
    [ModalPage, CanonicalUrl("/builds/purge"), SecuredTaskRequired(BuildMasterSecuredTask.EditBuilds)]
    internal sealed class PurgeBuildPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int BuildId { get; set; }

        public static string BuildUrl(int buildId) => HttpArgumentProvider.BuildUrl<PurgeBuildPage>(Arg("BuildId", buildId));

        protected override void CreateChildControls()
        {
            var build = DB.Builds_GetBuildById(BuildId);
            this.Title = "Purge Build " + build.Build_Number;

            var purgeButton = new PostBackButtonLink
            {
                InnerText = "Purge Build",
                Class = "button solid red"
            };
            purgeButton.Click += (s, e) =>
            {
                // The purge runs before closing, and the redirect target comes from the row loaded
                // earlier rather than from data that is now purged.
                DB.Builds_PurgeBuildData(build.Build_Id);

                // A positive application ID returns to that application's overview. Otherwise, for
                // example with an ID of 0, the user lands on the global overview page.
                if (build.Application_Id > 0)
                    this.CloseModalWindow(ApplicationOverviewPage.BuildUrl(build.Application_Id));
                else
                    this.CloseModalWindow(BuildMasterOverviewPage.BuildUrl());
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Purging this build will remove all historical data for this build. This cannot be undone.")
                ),
                new ActionButtonContainer(
                    purgeButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
