/*
 * Shows a modal pick list of approval types that can be added to one stage of a pipeline. The two
 * manual types, user and group approval, are fixed. The automatic types come from every loaded
 * extension component derived from PromotionRequirement. Each entry links to its edit page with
 * the pipeline's raft item id and the stage name.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Extensibility;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/select-approval")]
    [PageTitle("Select Gate Approval Type")]
    [ModalPage(MinimumWidth = 700, MinimumHeight = 400)]
    internal sealed class SelectApprovalPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int pipelineId, string stage)
        {
            return HttpArgumentProvider.BuildUrl<SelectApprovalPage>(Arg("PipelineId", pipelineId), Arg("Stage", stage));
        }

        [QueryStringArgument]
        public int PipelineId { get; set; }
        [QueryStringArgument]
        public string Stage { get; set; }

        protected override void CreateChildControls()
        {
            // The change-controls requirement appears only when the legacy change-controls setting
            // is on. The list is sorted by display name.
            var preqTypes = ExtensionsManager.GetComponentsByBaseClass<Privobex.Extensibility.PromotionRequirements.PromotionRequirement>()
                .Where(c => c.ComponentTypeName != "Privobex.BuildMaster.Extensibility.PromotionRequirements.ChangeControlsPromotionRequirement" || BuildMasterConfig.Legacy.ChangeControls)
                .OrderBy(c => c.Name);
            var pipelineData = DB.Pipelines_GetPipeline(this.PipelineId);
            // The edit pages take a raft item id built from the pipeline's application id and
            // name, not the numeric PipelineId, so it is rebuilt here from the loaded pipeline
            // row.
            var pipelineId = RaftItemId.Parse(RaftItemType.Pipeline, (Privobex.BuildMaster.ApplicationId)(int?)pipelineData.Application_Id, pipelineData.Pipeline_Name);

            this.MainContent.Add(
                new H3("Manual Approvals"),
                new PickList(
                    new PickListItem(EditUserApprovalPage.BuildUrl(pipelineId, this.Stage), "User Approval", "A sign-off that must be performed by a specific individual."),
                    new PickListItem(EditGroupApprovalPage.BuildUrl(pipelineId, this.Stage), "Group Approval", "A sign-off that may be performed by any member of a particular group.")
                ),
                new H3("Automatic Approvals"),
                new PickList(
                    from p in preqTypes
                    let editPageUrl = EditPromotionRequirementPage.BuildUrl(pipelineId, this.Stage, type: p.ComponentType)
                    select new PickListItem(editPageUrl, p.Name, p.Description)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink() { InnerText = "Cancel" }
                )
            );
        }
    }
}
