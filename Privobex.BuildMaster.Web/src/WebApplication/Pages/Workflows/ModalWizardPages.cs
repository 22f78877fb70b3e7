/*
 * Three modal workflow pages. Two of them list choices, each opening a follow-up editor page for a
 * workflow, and one writes a single flag and closes itself. The build-step picker puts one fixed
 * "create in BuildMaster" option above one entry per extension component derived from
 * BuildImporterBase. The requirement picker lists the two built-in approval kinds, then the
 * extension components carrying PromotionRequirementsPropertiesAttribute. The auto-promote page
 * reads the current workflow or step record and writes every field back unchanged except the
 * auto-promote indicator.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ExtensionComponent = Privobex.Extensibility.ExtensionComponent;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    /// <summary>
    /// Used to select which version of a Build Importer to create
    /// </summary>
    [PageTitle("Create Build Step")]
    [ModalPage(Width = 650, Height = 450)]
    [SecuredTaskRequired(SecuredTask.WorkflowAddEdit)]
    [CanonicalUrl("/workflows/build-step/new")]
    [Tag("workflows")]
    [Tag("builds")]
    internal sealed class SelectNewBuildImporterTemplatePage : WorkflowsPageBase
    {
        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        /// <param name="applicationId">The application identifier.</param>
        /// <returns>String.</returns>
        public static string BuildUrl(int workflowId, int? applicationId = null)
        {
            // ApplicationId is nullable here and is declared optional on the page, so the link may
            // carry only the workflow.
            return BuildBaseUrl<SelectNewBuildImporterTemplatePage>(
                Arg("WorkflowId", workflowId),
                Arg("ApplicationId", applicationId)
            );
        }

        /// <summary>
        /// Passed through unchanged to EditWorkflowBuildStepDeploymentPlanPage.BuildUrl, and read
        /// nowhere else on this page.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // Both lists read WorkflowId.Value, so the page expects a WorkflowId in the query
            // string. Without one, Nullable.Value throws InvalidOperationException.
            this.MainContent.Add(
                ItemPickList.Create(
                    new[] {
                        new
                        {
                            Title = "Create Builds in BuildMaster",
                            Description = "Select this option to create builds in BuildMaster, either with new build plan or by assigning an existing build plan.",
                            NavigateUrl = EditWorkflowBuildStepDeploymentPlanPage.BuildUrl(this.ApplicationId, this.WorkflowId.Value)
                        }
                    },
                    i => i.Title,
                    i => i.Description,
                    i => i.NavigateUrl
                ),
                new ItemPickList<ExtensionComponent>()
                {
                    ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<BuildImporterBase>(),
                    GetItemTitle = c => "Import Builds From: " + c.Name,
                    GetItemDescription = c => c.Description,
                    GetItemNavigateUrl = c => CreateOrEditBuildImporterTemplatePage.BuildUrl(this.WorkflowId.Value, c.ComponentType),
                    NavigateParent = false
                },
                new ActionButtonContainer(new CloseModalButtonLink())
           );
        }
    }

    /// <summary>
    /// Used to select which version of a Promotion Requirement to create
    /// </summary>
    [PageTitle("Select Requirement Type")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/workflows/select-requirement-type")]
    [Tag("workflows")]
    [Tag("approvals")]
    internal sealed class SelectRequirementTypePage : WorkflowsPageBase
    {
        /// <summary>
        /// Required, unlike the optional arguments on the other pages here. Every option's link is
        /// built from it.
        /// </summary>
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// The workflowId is optional and is handed on as is to each requirement editor's BuildUrl.
        /// </summary>
        public static string BuildUrl(int environmentId, int? workflowId = null)
        {
            return BuildBaseUrl<SelectRequirementTypePage>(
                Arg("EnvironmentId", environmentId),
                Arg("WorkflowId", workflowId)
            );
        }

        protected override void CreateChildControls()
        {
            // Concat needs both sequences to share one anonymous type, so the extension items must
            // declare Title, Description and Href with the same names, types and order as the
            // built-in items. The built-in approvals stay first, and only the extension items are
            // sorted by name.
            this.MainContent.Add(
                ItemPickList.Create(
                    new[] {
                        new
                        {
                            Title = "User Approval",
                            Description = "A specific user must approve for the build to be promoted.",
                            Href = CreateOrEditUserApprovalPage.BuildUrl(this.EnvironmentId, this.WorkflowId)
                        },
                        new
                        {
                            Title = "Group Approval",
                            Description = "A specific number of users which belong to a group must approve for the build to be promoted.",
                            Href = CreateOrEditGroupApprovalPage.BuildUrl(this.EnvironmentId, this.WorkflowId)
                        }
                    }.Concat(
                        ExtensionsManager.GetComponentsByProperties<PromotionRequirementsPropertiesAttribute>()
                        .OrderBy(c => c.Name)
                        .Select(c => new {
                            Title = c.Name,
                            Description = c.Description,
                            Href = CreateOrEditPromotionRequirementPage.BuildUrl(this.EnvironmentId, this.WorkflowId, c.ComponentType)
                        })
                    ),
                    i => i.Title,
                    i => i.Description,
                    i => i.Href
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }

    /// <summary>
    /// Sets the auto-promote flag of a workflow or of one of its steps
    /// </summary>
    [CanonicalUrl("/workflows/set-auto-promote")]
    [SecuredTaskRequired(SecuredTask.WorkflowAddEdit)]
    [Tag("workflows")]
    [Tag("promotions")]
    sealed class SetAutoPromotePage : WorkflowsPageBase
    {
        /// <summary>
        /// A null EnvironmentId sets the workflow's own flag. A value sets the flag on the step for
        /// that environment.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }

        [YNQueryStringArgument]
        public bool AutoPromote { get; set; }

        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <param name="workflowId">The workflow identifier.</param>
        /// <param name="environmentId">The environment identifier.</param>
        /// <param name="autoPromote">if set to <c>true</c> [automatic promote].</param>
        /// <returns>String.</returns>
        public static string BuildUrl(int workflowId, int? environmentId, bool autoPromote)
        {
            // All three values go into the query string, so the link alone fully describes the
            // change.
            return BuildBaseUrl<SetAutoPromotePage>(
                Arg("WorkflowId", workflowId),
                Arg("EnvironmentId", environmentId),
                Arg("AutoPromote", autoPromote)
            );
        }

        /// <summary>
        /// The change is written while controls are being created, so simply opening the URL
        /// performs the update.
        /// </summary>
        protected override void CreateChildControls()
        {
            // null = update workflow
            if (!this.EnvironmentId.HasValue)
            {
                // First() throws if no workflow matches the id, so nothing is written in that
                // case.
                var workflow = Data.StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.First();
                // Every field is copied from the record just read, so only the auto-promote
                // argument changes. The passed value becomes "Y" or "N", and AllowLocalChanges is
                // also turned back into "Y"/"N".
                Data.StoredProcs.Workflows_CreateOrUpdateWorkflow(
                    workflow.Workflow_Id,
                    null,
                    workflow.Workflow_Name,
                    workflow.Active_Indicator,
                    workflow.AutoIncrementRelease_Indicator,
                    workflow.AutoDeployRelease_Indicator,
                    workflow.AllowOutOfSequencePromotions_Indicator,
                    workflow.AutoCancelReleases_Indicator,
                    workflow.Color_Code,
                    this.AutoPromote ? "Y" : "N",
                    workflow.AllowLocalChanges_Indicator ? "Y" : "N"
                ).Execute();
            }
            else
            {
                // The step is found by workflow and environment. Its deployment plan and
                // Step_Sequence are written back so its plan and position stay the same.
                var workflowStep = Data.StoredProcs.Workflows_GetWorkflowStep(this.WorkflowId, this.EnvironmentId).Execute().WorkflowSteps_Extended.First();
                Data.StoredProcs.Workflows_CreateOrUpdateWorkflowStep(
                    workflowStep.Workflow_Id,
                    workflowStep.Environment_Id,
                    workflowStep.DeploymentPlan_Id,
                    this.AutoPromote ? "Y" : "N",
                    workflowStep.Step_Sequence
                ).Execute();
            }

            // Reached only after the chosen update has executed, so an exception from either
            // stored procedure leaves this call unrun.
            this.CloseModalWindow();
        }
    }
}
