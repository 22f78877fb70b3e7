/*
 * Lets a user set or change the deployment plan that serves as a workflow's build step, in a modal
 * page. It loads the workflow and sends workflows whose build step is only an importer template to
 * the template editor. Otherwise it shows a plan picker preselected with the current build plan.
 * Save uses the chosen plan or creates a new one, stores it through Workflows_SetBuildStep and
 * closes the modal.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/build-step-plan/edit")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [Tag("workflows")]
    [ModalPage(Width = 700, Height = 400)]
    internal sealed class EditWorkflowBuildStepDeploymentPlanPage : WorkflowsPageBase
    {
        /// <summary>
        /// Optional, and passed unchanged to the picker's ApplicationId, so the picker may receive
        /// null.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int? applicationId, int workflowId)
        {
            return BuildBaseUrl<EditWorkflowBuildStepDeploymentPlanPage>(Arg("ApplicationId", applicationId), Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            var result = StoredProcs
                    .Workflows_GetWorkflow(this.WorkflowId)
                    .Execute();

            var workflow = result.Workflows_Extended.FirstOrDefault();
            if (workflow == null)
                throw new InvalidOperationException("Workflow does not exist.");

            // Redirects only when there is a template and no build plan. If both are set, the plan
            // editor is shown here instead.
            if ((workflow.Build_DeploymentPlan_Id == null) && (workflow.BuildImporterTemplate_Configuration != null))
            {
                this.Response.Redirect(CreateOrEditBuildImporterTemplatePage.BuildUrl(this.WorkflowId.Value));
                // Stops building controls once the redirect has been issued.
                return;
            }

            var ddlDeploymentPlan = new WorkflowStepDeploymentPlanPicker
            {
                ApplicationId = this.ApplicationId,
                ShowBuildSteps=true
            };

            // With no current build plan, the picker keeps its own default selection.
            if (workflow.Build_DeploymentPlan_Id != null)
            {
                ddlDeploymentPlan.SelectedDeploymentPlanId = workflow.Build_DeploymentPlan_Id.Value;
            }

            // For example, a workflow named Release with no build plan gets the title "Create
            // Release Workflow Build Plan", and one with a plan gets "Change Release Workflow
            // Build Plan".
            this.Title = string.Format("{0} {1} Workflow Build Plan", workflow.Build_DeploymentPlan_Id == null ? "Create" : "Change", workflow.Workflow_Name);

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
            };

            btnSave.Click += (s, e) =>
                {
                    int planId;
                    // A null selection creates a new deployment plan with all-null arguments and
                    // uses the id it returns.
                    if (ddlDeploymentPlan.SelectedDeploymentPlanId == null)
                    {
                        planId = StoredProcs
                            .Plans_CreateOrUpdateDeploymentPlan(null, null, null)
                            .Execute().Value;
                    }
                    else
                    {
                        planId = ddlDeploymentPlan.SelectedDeploymentPlanId.Value;
                    }

                    // Stores the chosen or new plan id as the workflow's build step.
                    StoredProcs
                        .Workflows_SetBuildStep(
                            this.WorkflowId,
                            planId,
                            null
                        )
                        .Execute();
                    this.CloseModalWindow();
                };

            // The build-failure warning is visible only when a build plan already exists, so it
            // appears when changing a plan and not when creating one.
            this.MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Warning,
                    new P("Changing this application's build plan may cause build failures.")
                )
                {
                    Visible = (workflow.Build_DeploymentPlan_Id != null)
                },
                new SlimFormField("Build plan:", ddlDeploymentPlan)
                {
                    HelpText = "Whenever a new build is created for a release that uses this workflow, it will use the selected build/deployment plan."
                },
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
		}
    }
}
