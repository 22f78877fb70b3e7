/*
 * Lists all pipelines under a "Pipelines" banner. It offers a "Create Pipeline" button that opens
 * the pipeline details editor in a modal.
 */
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines")]
    [PageTitle("Pipelines")]
    internal sealed class PipelinesOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<PipelinesOverviewPage>();

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new Banner("Pipelines"),
                new ContentContainer(
                    new PipelinesList(),
                    new ActionButtonContainer(new OpenModalButtonLink(EditPipelineDetailsPage.BuildUrl(), "Create Pipeline")).To(c => c.Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PipelineDefinition_Manage))
                )
            );
        }
    }
}
