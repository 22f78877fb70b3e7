using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PipelineBlock : SecuredLink
    {
        public PipelineBlock(Releases_Extended release)
        {
            this.Class = "pipeline-block";
            if (!string.IsNullOrEmpty(release.Pipeline_Color))
            {
                string color = release.Pipeline_Color;
                this.Style += "background-color: " + color + "; color: " + WUtil.GetContrastingTextColor(color);
            }

            this.Text = release.Pipeline_Name;
            this.Href = PipelineDetailsPage.BuildUrl(release.Pipeline_Id.GetValueOrDefault());

            this.Tasks = new[] { BuildMasterSecuredTask.Releases_PromoteStage, BuildMasterSecuredTask.PipelineManager_View };
            this.TaskMode = SecuredLink.TaskValidationMode.RequireAny;
            this.ApplicationId = release.Application_Id;
        }
        public PipelineBlock(Releases_Slim release)
        {
            this.Class = "pipeline-block";
            if (!string.IsNullOrEmpty(release.Pipeline_Color))
            {
                string color = release.Pipeline_Color;
                this.Style += "background-color: " + color + "; color: " + WUtil.GetContrastingTextColor(color);
            }

            this.Text = release.Pipeline_Name;
            this.Href = PipelineDetailsPage.BuildUrl(release.Pipeline_Id.GetValueOrDefault());

            this.Tasks = new[] { BuildMasterSecuredTask.Releases_PromoteStage, BuildMasterSecuredTask.PipelineManager_View };
            this.TaskMode = SecuredLink.TaskValidationMode.RequireAny;
            this.ApplicationId = release.Application_Id;
        }
        public PipelineBlock(Privobex.BuildMaster.Pipelines.Pipeline p, Privobex.BuildMaster.Data.Tables.Pipelines data)
        {
            this.Class = "pipeline-block";
            if (!string.IsNullOrEmpty(p.Color))
            {
                this.Style += "background-color: " + p.Color + "; color: " + WUtil.GetContrastingTextColor(p.Color);
            }

            this.Text = p.Name;
            this.Href = PipelineDetailsPage.BuildUrl(data.Pipeline_Id);

            this.Tasks = new[] { BuildMasterSecuredTask.Releases_PromoteStage, BuildMasterSecuredTask.PipelineManager_View };
            this.TaskMode = SecuredLink.TaskValidationMode.RequireAny;
            this.ApplicationId = data.Application_Id;
        }
    }
}
