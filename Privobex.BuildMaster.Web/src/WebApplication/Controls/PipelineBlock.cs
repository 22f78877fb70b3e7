/*
 * Builds a secured link shown as a coloured pipeline badge, from either release row type or from a
 * loaded Pipeline together with its row. Every constructor sets the same CSS class, an optional
 * inline background colour paired with WUtil.GetContrastingTextColor, the pipeline name as the
 * text and a link from GetPipelineUrl. Tasks lists Releases_PromoteStage and PipelineManager_View
 * with RequireAny, so either task is enough for the link's application. The two release
 * constructors are identical, so a change to one usually belongs in the other.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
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
            // A null or empty colour leaves Style untouched. Otherwise the colour string is
            // appended as given: '#336699' produces 'background-color: #336699; color: ' followed
            // by the contrasting colour.
            if (!string.IsNullOrEmpty(release.Pipeline_Color))
            {
                string color = release.Pipeline_Color;
                this.Style += "background-color: " + color + "; color: " + WUtil.GetContrastingTextColor(color);
            }

            this.Text = release.Pipeline_Name;
            this.Href = GetPipelineUrl(release.Application_Id, release.Pipeline_Name);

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
            this.Href = GetPipelineUrl(release.Application_Id, release.Pipeline_Name);

            this.Tasks = new[] { BuildMasterSecuredTask.Releases_PromoteStage, BuildMasterSecuredTask.PipelineManager_View };
            this.TaskMode = SecuredLink.TaskValidationMode.RequireAny;
            this.ApplicationId = release.Application_Id;
        }
        /// <summary>
        /// Text and colour come from the parsed Pipeline, while the URL and application come from
        /// the row, so the link follows the row's name and application id.
        /// </summary>
        public PipelineBlock(Privobex.BuildMaster.Pipelines.Pipeline p, Privobex.BuildMaster.Data.Tables.Pipelines data)
        {
            this.Class = "pipeline-block";
            if (!string.IsNullOrEmpty(p.Color))
            {
                this.Style += "background-color: " + p.Color + "; color: " + WUtil.GetContrastingTextColor(p.Color);
            }

            this.Text = p.Name;
            this.Href = GetPipelineUrl(data.Application_Id, data.Pipeline_Name);

            this.Tasks = new[] { BuildMasterSecuredTask.Releases_PromoteStage, BuildMasterSecuredTask.PipelineManager_View };
            this.TaskMode = SecuredLink.TaskValidationMode.RequireAny;
            this.ApplicationId = data.Application_Id;
        }

        // The pipeline's own page (the release names its pipeline by app-relative id); none when the name doesn't parse.
        private static string GetPipelineUrl(int? applicationId, string pipelineName)
        {
            var pipelineId = RaftItemId.TryParse(RaftItemType.Pipeline, applicationId, pipelineName);
            return pipelineId == null ? null : PipelineOverviewPage.BuildUrl(pipelineId, null);
        }
    }
}
