/*
 * Hosts the extension editor for a promotion requirement in a modal. It handles either an existing
 * requirement found by its id or a new one of a chosen requirement type. The page only sets the
 * title and initialises a PromotionRequirementEditorHost. The host raises ExtensionSaved after a
 * save, and the page then closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [ModalPage(MinimumWidth=640, MinimumHeight=480)]
    [Tag("workflows")]
    [CanonicalUrl("/workflows/promotion-requirements/edit")]
    internal sealed class CreateOrEditPromotionRequirementPage : WorkflowsPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? RequirementId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type RequirementType { get; set; }

        /// <summary>
        /// The create URL carries environment, workflow and requirement type, because the create
        /// branch needs RequirementType to set up the editor and title.
        /// </summary>
        public static string BuildUrl(int environmentId, int? workflowId = null, Type requirementType = null)
        {
            return BuildBaseUrl<CreateOrEditPromotionRequirementPage>(Arg("EnvironmentId", environmentId), Arg("WorkflowId", workflowId), Arg("RequirementType", requirementType));
        }

        /// <summary>
        /// The edit URL carries only the id, since the edit branch hands nothing else to the editor
        /// host.
        /// </summary>
        public static string BuildUrl(int requirementId)
        {
            return BuildBaseUrl<CreateOrEditPromotionRequirementPage>(Arg("RequirementId", requirementId));
        }

        protected override void CreateChildControls()
        {
            var editorHost = new PromotionRequirementEditorHost();
            // The modal closes only when the host reports a save, not on every postback.
            editorHost.ExtensionSaved += (_s, _e) => this.CloseModalWindow();
            if (this.RequirementId != null)
            {
                editorHost.Initialize(this.RequirementId.Value);
                // PromotionRequirementName is read after Initialize, the call that gives the host
                // the requirement.
                this.Title = string.Concat("Edit ", editorHost.PromotionRequirementName, " Promotion Requirement");
            }
            else
            {
                editorHost.Initialize(this.EnvironmentId, this.WorkflowId, this.RequirementType);
                // The displayed name comes from the type's ExtensionPropertiesAttribute, so this
                // branch relies on RequirementType being given and carrying that attribute.
                this.Title = string.Concat("Create New ", this.RequirementType.GetCustomAttribute<ExtensionPropertiesAttribute>().Name, " Promotion Requirement");
            }

            this.MainContent.Add(editorHost);
        }
    }
}
