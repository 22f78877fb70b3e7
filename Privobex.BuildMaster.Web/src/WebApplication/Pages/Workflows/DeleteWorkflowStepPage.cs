/*
 * Shows a confirmation modal for deleting one step of a workflow, identified by workflow and
 * environment. It loads the step first to build the title and to get its Step_Sequence. The delete
 * handler then removes the step by workflow id and that sequence, not by environment, and closes
 * the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [ModalPage]
    [CanonicalUrl("/workflows/delete-step")]
    [Tag("workflows")]
    internal sealed class DeleteWorkflowStepPage : WorkflowsPageBase
    {
        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        public static string BuildUrl(int workflowId, int environmentId)
        {
            return BuildBaseUrl<DeleteWorkflowStepPage>(Arg("WorkflowId", workflowId), Arg("EnvironmentId", environmentId));
        }

        protected override void CreateChildControls()
        {
            // The step is looked up on every build of the controls, and a missing step throws
            // before any button is offered.
            var output = StoredProcs.Workflows_GetWorkflowStep(WorkflowId, EnvironmentId).Execute();
            var step = output.WorkflowSteps_Extended.FirstOrDefault();
            if (step == null)
                throw new InvalidOperationException("Workflow step not found.");

            this.Title = string.Concat("Delete ", step.Workflow_Name, " ", step.Environment_Name, " Workflow Step");

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Yes, Delete Workflow Step"
            };
            btnDelete.Click += (s, e) =>
            {
                // Uses the Step_Sequence looked up above, because this stored procedure identifies
                // a step by its sequence within the workflow rather than by environment.
                StoredProcs.Workflows_DeleteStep(WorkflowId, step.Step_Sequence).Execute();
                CloseModalWindow();
            };

            MainContent.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Attention, new P("If you delete this workflow step, it will affect all releases that are using this workflow. Are you sure you want to do this?")),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
