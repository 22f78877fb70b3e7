/*
 * Builds a modal list of the promotion requirement types found by the extensions manager, and
 * passes the current pipeline id and stage to each item's link into the requirement editor, so a
 * choice here leads to a new automatic approval on that same stage.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    /// <summary>
    /// Lists every available approval requirement type; picking one opens the editor in create mode
    /// for that type.
    /// </summary>
    [ModalPage(MinimumWidth = 700, MinimumHeight = 400)]
    [CanonicalUrl("/pipelines/select-promotion-requirement")]
    [PageTitle("Select Custom Requirement Type")]
    internal sealed class SelectPromotionRequirementPage : PipelineEditorPage
    {
        /// <summary>
        /// Takes no index or type, because this page only chooses a type; the editor page gets
        /// those arguments later from the list links.
        /// </summary>
        public static string BuildUrl(RaftItemId pipelineId, string stageName)
        {
            return HttpArgumentProvider.BuildUrl<SelectPromotionRequirementPage>(
                Arg("PipelineId", pipelineId),
                Arg("Stage", stageName)
            );
        }

        /// <summary>
        /// Only passed through to the editor links, so the requirement is added to the stage it was
        /// opened for.
        /// </summary>
        [QueryStringArgument]
        public string Stage { get; set; }

        protected override void CreateChildControls()
        {
            // No component filter is applied, and types are sorted by display name for a stable
            // list.
            var components = ExtensionsManager
                .GetComponentsByBaseClass<PromotionRequirement>(Privobex.Extensibility.ExtensionComponentFilterOptions.None)
                .OrderBy(c => c.Name);

            // Each link passes a null index plus the component's type, which sends the editor down
            // its create path and appends the new approval. Cancel closes the modal and leaves the
            // pipeline unchanged.
            this.MainContent.Add(
                new PickList(
                    from p in components
                    select new PickListItem(EditPromotionRequirementPage.BuildUrl(this.PipelineId, this.Stage, null, p.ComponentType), p.Name, p.Description)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink
                    {
                        InnerText = "Cancel"
                    }
                )
            );
        }
    }
}
