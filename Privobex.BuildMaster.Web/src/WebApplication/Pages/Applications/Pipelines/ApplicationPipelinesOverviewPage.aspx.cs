/*
 * Lists an application's pipelines under its navigation banner, with a title built from the
 * application name. The Create Pipeline button opens the pipeline creation modal and is hidden
 * unless the user has ManagePipelines for this application.
 */
using System.Linq;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines
{
    [ApplicationCanonicalUrl("/pipelines")]
    internal sealed class ApplicationPipelinesOverviewPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationPipelinesOverviewPage>(applicationId);

        protected override void CreateChildControls()
        {
            var app = Data.DB.Applications_GetApplication(this.ApplicationId);
            // Set before the banner is built, because the banner takes this title as its label.
            this.Title = app.Application_Name + " Pipelines";

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new PipelinesList
                    {
                        ApplicationId = this.ApplicationId
                    },
                    new ActionButtonContainer(
                        new OpenModalButtonLink(
                            Pages.Pipelines.CreatePipelinePage.BuildUrl(this.ApplicationId, this.ApplicationId),
                            "Create Pipeline"
                        )
                        { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManagePipelines, applicationId: this.ApplicationId) }
                    )
                )
            );
        }
    }
}
