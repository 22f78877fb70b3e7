/*
 * Confirms and performs removal of one stage from a pipeline in a modal window. The stage is
 * looked up by the StageName query argument in the working pipeline. The delete button removes it
 * from that working copy and calls SaveWorkingPipelineAndClose, so this page never writes the raft
 * item; SavePipelinePage is where the working pipeline is committed.
 */
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/pipelines/delete-stage")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelineEdit)]
    internal sealed class DeleteStagePage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId, string stageName = null) => HttpArgumentProvider.BuildUrl<DeleteStagePage>(Arg("PipelineId", pipelineId), Arg("StageName", stageName));

        [QueryStringArgument]
        public string StageName { get; set; }

        protected override void CreateChildControls()
        {
            // The null-conditional covers a missing working pipeline. Either that or an unknown
            // stage name gives null, which closes the modal without rendering anything.
            var stage = this.WorkingPipeline?.Stages.TryGetStage(this.StageName);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }
            this.Title = "Delete " + WorkingPipeline.Name + " Pipeline " + stage.Name + " Stage";

            var deleteLink = new PostBackButtonLink("Delete Stage", () =>
            {
                // The removal changes only the working copy, so it can still be reviewed or
                // abandoned before the pipeline is committed.
                this.WorkingPipeline.Stages.Remove(stage);
                this.SaveWorkingPipelineAndClose();
            })
            {
                Class = "button solid red"
            };

            this.MainContent.Add(
                InfoBox.Warning(new P($"Deleting a pipeline stage may cause deployment failures, are you sure you want to delete the {stage.Name} stage?")),
                new ActionButtonContainer(
                    deleteLink,
                    new CloseModalButtonLink() { InnerText = "Cancel" }
                )
            );
        }
    }
}
