using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Workflows
{
    /// <summary>
    /// The steps of one workflow (<see cref="WorkflowId"/>), or of each active workflow of an
    /// application (<see cref="ApplicationId"/>): per workflow its name, then its steps in order with
    /// each step's environment, deployment plan and whether it promotes on its own.
    /// </summary>
    internal sealed class WorkflowEditor : CompositeControl
    {
        public int? WorkflowId { get; set; }
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            var workflowIds = this.WorkflowId != null
                ? new[] { this.WorkflowId.Value }
                : StoredProcs.Workflows_GetWorkflows(this.ApplicationId, Domains.YN.No, Domains.YN.No).Execute().Select(w => w.Workflow_Id).ToArray();

            var container = new Div { Class = "workflow-editor" };
            foreach (var workflowId in workflowIds)
            {
                var results = StoredProcs.Workflows_GetWorkflow(workflowId).Execute();
                var workflow = results.Workflows_Extended.FirstOrDefault();
                if (workflow == null)
                    continue;

                var steps = new Ul { Class = "workflow-steps" };
                foreach (var step in results.WorkflowSteps_Extended.OrderBy(s => s.Step_Sequence))
                {
                    steps.Controls.Add(
                        new Li(
                            new B(step.Environment_Name),
                            " " + (step.DeploymentPlan_Name ?? "(no deployment plan)"),
                            step.AutoPromote_Indicator ? " (promotes automatically)" : string.Empty
                        )
                    );
                }

                container.Controls.Add(
                    new Div(
                        new H3(workflow.Workflow_Name),
                        steps.Controls.Count > 0 ? (Control)steps : new P("This workflow has no steps.")
                    )
                    { Class = "workflow" }
                );
            }

            this.Controls.Add(container);
        }
    }
}
