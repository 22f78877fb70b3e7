using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Workflows;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    /// <summary>
    /// Modal dialog that sets the deployment plan the application's workflows run in an environment: the
    /// plan of each of their steps for that environment.
    /// </summary>
    [PageTitle("Change Deployment Plan")]
    [ModalPage(Width = 600, Height = 250)]
    [ApplicationCanonicalUrl("/workflows/change-deployment-plan")]
    [SecuredTaskRequired(SecuredTask.WorkflowsManage)]
    [Tag("workflows")]
    [Tag("deployments")]
    internal sealed class ChangeDeploymentPlanPage : ApplicationPageBase, IScopedByEnvironment
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        int? IScopedByEnvironment.EnvironmentId => this.EnvironmentId;

        public static string BuildUrl(int applicationId, int environmentId)
        {
            return BuildBaseUrl<ChangeDeploymentPlanPage>(applicationId, Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            var steps = StoredProcs.Workflows_GetWorkflows(this.ApplicationId, YNIndicator.No, YNIndicator.No).Execute()
                .SelectMany(w => StoredProcs.Workflows_GetWorkflow(w.Workflow_Id).Execute().WorkflowSteps_Extended)
                .Where(s => s.Environment_Id == this.EnvironmentId)
                .ToList();

            // Zero, not null, when no step has a plan: null would read as "create a new plan".
            var ddlDeploymentPlan = new WorkflowStepDeploymentPlanPicker
            {
                ApplicationId = this.ApplicationId,
                SelectedDeploymentPlanId = steps.Select(s => s.DeploymentPlan_Id).FirstOrDefault(p => p != null) ?? 0
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                int planId = ddlDeploymentPlan.SelectedDeploymentPlanId ?? StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, null, null).Execute().Value;
                foreach (var step in steps)
                    StoredProcs.Workflows_CreateOrUpdateWorkflowStep(step.Workflow_Id, step.Environment_Id, planId).Execute();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Deployment plan:", ddlDeploymentPlan),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
