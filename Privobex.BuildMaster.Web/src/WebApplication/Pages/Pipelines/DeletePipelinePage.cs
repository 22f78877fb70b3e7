/*
 * Confirms and performs deletion of a stored pipeline in a modal window. The page first checks
 * that the stored pipeline exists. It then counts the active releases that reference it, so the
 * warning can say whether any would be affected. The delete button's postback removes the stored
 * item and the editor's working file, clears the pipeline cache and broadcasts a configuration
 * reapply. It then closes the modal and sends the browser to the pipeline list.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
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
    [CanonicalUrl("/pipelines/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.PipelineEdit)]
    internal sealed class DeletePipelinePage : PipelineEditorPage
    {
        public static string BuildUrl(RaftItemId pipelineId) => HttpArgumentProvider.BuildUrl<DeletePipelinePage>(Arg("PipelineId", pipelineId));

        protected override void CreateChildControls()
        {
            var plRaft = this.RaftPipelineInfo;
            // A pipeline that is already gone, or was never stored, has nothing to confirm, so the
            // modal just closes.
            if (!plRaft.Exists)
            {
                this.CloseModalWindow();
                return;
            }

            this.Title = "Delete " + this.RaftPipelineInfo.ToAppRelativeId() + " Pipeline";

            var deleteLink = new PostBackButtonLink("Delete Pipeline", () =>
            {
                RaftItems.DeleteItem(this.PipelineId);

                // Deleting the working file as well means no leftover edit copy remains for a
                // pipeline that no longer exists.
                DeleteWorkingFile(this.PipelineId.ToString());
                PipelineCache.InvalidateAll();
                ServiceUtil.Messenger.SendMessage(new Messaging.ReapplyConfigurationMessage());
                // Application pipelines return to their own application's list, while global
                // pipelines return to the list for the default application id.
                if (this.PipelineId.ApplicationId.IsNotGlobal)
                    this.CloseModalWindow(ListPipelinesPage.BuildUrl(this.PipelineId.ApplicationId, false));
                else
                    this.CloseModalWindow(ListPipelinesPage.BuildUrl(default(ApplicationId), false));
            })
            {
                Class = "button solid red"
            };

            // Only the count is used. Zero shows the "not used" paragraph; any other count shows a
            // link to the active releases filtered by this pipeline's application-relative name.
            var usedInReleases = DB.Releases_GetReleases((int?)this.PipelineId.ApplicationId, ReleaseStatus.Active, this.PipelineId.ToAppRelativeId(this.PipelineId.ApplicationId), null).Count;

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("This pipeline is not being used by any active releases."){Visible = usedInReleases == 0},
                    new P(new object[] { "This pipeline is used by ", new A(ListReleasesPage.BuildUrl(this.PipelineId.ApplicationId, ReleaseStatus.Active, this.PipelineId.ToAppRelativeId(this.PipelineId.ApplicationId)), $"{usedInReleases} active releases"){ Target = "_blank" }, "." }){ Visible = usedInReleases > 0 },
                    new P($"Deleting a pipeline may cause deployment failures for active releases, or rollback problems for deployed releases, are you sure you want to delete the {this.PipelineId.ItemName} pipeline?")
                ),
                new ActionButtonContainer(
                    deleteLink,
                    new CloseModalButtonLink() { InnerText = "Cancel" }
                )
            );
        }
    }
}
