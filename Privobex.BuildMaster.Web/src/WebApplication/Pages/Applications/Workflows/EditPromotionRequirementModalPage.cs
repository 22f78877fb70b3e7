/*
 * Modal page that creates or edits a single promotion requirement on a workflow step, identified
 * by workflow and environment. The two BuildUrl overloads pick the mode: one passes a requirement
 * type for creation, the other a sequence number for editing. CreateChildControls initializes a
 * PromotionRequirementEditorHost to match, sets the page title, and closes the modal once the
 * editor reports a save.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [ApplicationCanonicalUrl("/workflows/editpromotionrequirement")]
    [ModalPage]
    [SecuredTaskRequired(SecuredTask.WorkflowManage)]
    [Tag("workflows")]
    internal sealed class EditPromotionRequirementModalPage : WorkflowPageBase, IScopedByEnvironment
    {
        public override ResourceVersion TargetClientResourceVersion { get { return PrivobexLibCR.Versions.jq171; } }

        /// <summary>
        /// Read only when PromotionRequirementSeq is absent, as the extension type to create.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type PromotionRequirementType { get; set; }
        /// <summary>
        /// When present the page is in edit mode, and the value is handed to the editor host to
        /// select the existing requirement.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? PromotionRequirementSeq { get; set; }
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// Exposes the required environment id in the interface's nullable form; here it is never
        /// null.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId { get { return this.EnvironmentId; } }

        public static string BuildUrl(int applicationId, int workflowId, int environmentId, Type promotionRequirementType)
        {
            return BuildBaseUrl<EditPromotionRequirementModalPage>(applicationId, Arg("WorkflowId", workflowId), Arg("EnvironmentId", environmentId), Arg("PromotionRequirementType", promotionRequirementType));
        }
        public static string BuildUrl(int applicationId, int workflowId, int environmentId, int promotionRequirementSeq)
        {
            return BuildBaseUrl<EditPromotionRequirementModalPage>(applicationId, Arg("WorkflowId", workflowId), Arg("EnvironmentId", environmentId), Arg("PromotionRequirementSeq", promotionRequirementSeq));
        }

        protected override void CreateChildControls()
        {
            var upgradeOverview = new UpgradeOverviewSlim { PlusFeatureCode = UpgradeCodes.PromotionRequirements };
            var editorHost = new PromotionRequirementEditorHost();

            StoredProcs.Workflows_GetWorkflowStep(this.WorkflowId, this.EnvironmentId).Execute();

            // Any successful save from the editor closes the modal, in either mode.
            editorHost.ExtensionSaved += (_s, _e) => this.CloseModalWindow();

            if (this.PromotionRequirementSeq != null)
            {
                editorHost.Initialize(this.WorkflowId, this.EnvironmentId, this.PromotionRequirementSeq.Value);
                // The title takes the requirement's name from the editor host, which is read only
                // after Initialize has run.
                this.Title = string.Format("Edit {0} Promotion Requirement", editorHost.PromotionRequirementName);
            }
            else
            {
                editorHost.Initialize(this.WorkflowId, this.EnvironmentId, this.PromotionRequirementType);
                // In create mode no requirement exists yet, so the display name is the Name of the
                // ExtensionPropertiesAttribute on the requested type.
                this.Title = string.Format("Create New {0} Promotion Requirement", Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(this.PromotionRequirementType).Name);
            }

            // The upgrade overview comes after the editor and carries the plus-feature code for
            // promotion requirements.
            this.MainContent.Add(
                new PageHeading { Description = "Specify initial configuration for the promotion requirement." },
                editorHost,
                upgradeOverview
            );
        }
    }
}
