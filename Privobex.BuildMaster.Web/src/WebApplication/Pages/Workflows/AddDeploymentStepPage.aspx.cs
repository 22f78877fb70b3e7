/*
 * Lets a user add one environment step to a workflow from a modal page. Each render loads the
 * workflow and every environment, then keeps only the active environments the workflow has no step
 * for yet. If none are left, it shows a notice and a close button. Otherwise it builds an
 * environment list, a deployment plan picker and a Save button. Save writes the step through
 * Workflows_CreateOrUpdateWorkflowStep and closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/steps/add")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [Tag("workflows")]
    [Tag("deployments")]
    [ModalPage(Width = 600, Height = 250)]
    internal sealed class AddDeploymentStepPage : WorkflowsPageBase
    {
        /// <summary>
        /// Produces the page URL with WorkflowId as the query argument, which the base page exposes
        /// as this.WorkflowId.
        /// </summary>
        public static string BuildUrl(int workflowId)
        {
            return BuildBaseUrl<AddDeploymentStepPage>(Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            var workflow = StoredProcs
                .Workflows_GetWorkflow(this.WorkflowId)
                .Execute();

            // First() throws when no workflow row comes back, so an unknown WorkflowId fails here
            // before anything is rendered.
            var workflowInfo = workflow.Workflows_Extended.First();
            this.Title = string.Format("Add Step to {0} Workflow", workflowInfo.Workflow_Name);

            var environments = StoredProcs
                .Environments_GetEnvironments(null)
                .Execute();

            // Environment ids already used by a step are collected into a set, so the filter below
            // can check each environment against it.
            var inclusedEnvironments = workflow.WorkflowSteps_Extended.Select(s => s.Environment_Id).ToHashSet();
            // Keeps environments that are active and not in the set. For example, if environments
            // 1 and 2 are active, 3 is inactive and a step exists for 1, only environment 2
            // remains.
            var remainingEnvironments = environments.Where(e => (e.Active_Indicator == YNIndicator.Yes) && !inclusedEnvironments.Contains(e.Environment_Id)).ToList();

            // With nothing left to add, only the notice and a close button are rendered, and no
            // form or Save handler is created.
            if (remainingEnvironments.Count == 0)
            {
                this.MainContent.Add(
                    new InfoBox(InfoBox.InfoBoxTypes.Information,
                            new P("This workflow already contains every active environment in BuildMaster.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );

                return;
            }

            var ddlEnvironment = new ComboSelect
            {
                ID = "ddlEnvironment"
            };

            // Each item's value is the environment id as text, and the Save handler reads it back
            // with int.Parse.
            ddlEnvironment.Items.AddRange((
                from e in remainingEnvironments
                select new ListItem(e.Environment_Name, e.Environment_Id.ToString())
            ).ToArray());

            var ddlDeploymentPlan = new WorkflowStepDeploymentPlanPicker()
            {
                ApplicationId = workflowInfo.Single_Application_Id
            };

            var singleApplicationPlans = StoredProcs
                .Applications_GetWorkflowSteps(workflowInfo.Single_Application_Id, YNIndicator.No)
                .Execute();

            // The plan preselected in the picker is the application's plan for the first remaining
            // environment, which is also the first item in the environment list.
            var systemPlan = singleApplicationPlans.ApplicationDeploymentPlans.FirstOrDefault(p => p.Environment_Id == remainingEnvironments.First().Environment_Id);

            // When the application has no plan for that environment, the picker is set to 0
            // instead of a plan id.
            if (systemPlan == null)
                ddlDeploymentPlan.SelectedDeploymentPlanId = 0;
            else
                ddlDeploymentPlan.SelectedDeploymentPlanId = systemPlan.DeploymentPlan_Id;

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save",
            };
            btnSave.Click += (s, e) =>
                {
                    int planId;

                    // A null selection creates a new deployment plan with all-null arguments, and
                    // the id it returns becomes the step's plan.
                    if (ddlDeploymentPlan.SelectedDeploymentPlanId == null)
                        planId = StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, null, null).Execute().Value;
                    else
                        planId = ddlDeploymentPlan.SelectedDeploymentPlanId.Value;

                    // Saves the step for the selected environment against the chosen or newly
                    // created plan.
                    StoredProcs
                        .Workflows_CreateOrUpdateWorkflowStep(
                            this.WorkflowId,
                            int.Parse(ddlEnvironment.SelectedValue),
                            planId,
                            YN.No,
                            null
                        )
                        .Execute();
                    this.CloseModalWindow(false);
                };

            this.MainContent.Add(
                new SlimFormField("Environment:", ddlEnvironment),
                new SlimFormField("Deployment plan:", ddlDeploymentPlan),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
