/*
 * Confirms and removes a workflow's build step in a modal page that requires both workflow
 * configuration and build deletion rights. It loads the workflow and shows a note when there is no
 * build step. Otherwise it shows a warning and a delete button. Deleting clears the build step
 * through Workflows_SetBuildStep, clears WebUserContext's cache and closes the modal.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Workflows
{
    [CanonicalUrl("/workflows/delete-build-step")]
    [SecuredTaskRequired(SecuredTask.WorkflowsConfigure)]
    [SecuredTaskRequired(SecuredTask.BuildDelete)]
    [Tag("workflows")]
    [Tag("builds")]
    [ModalPage(Width = 600, Height = 250)]
    internal sealed class DeleteBuildStepPage : WorkflowsPageBase
    {
        public static string BuildUrl(int workflowId)
        {
            return BuildBaseUrl<DeleteBuildStepPage>(Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            var workflow = StoredProcs
                .Workflows_GetWorkflow(this.WorkflowId)
                .Execute()
                .Workflows_Extended
                .FirstOrDefault();

            // A missing workflow is treated as an error rather than shown as a message.
            if (workflow == null)
                throw new InvalidOperationException("Workflow does not exist.");
            this.Title = string.Format("Delete {0} Workflow Build Step", workflow.Workflow_Name);
            // A build step counts as present if either a build plan id or an importer template
            // configuration is set, and only when both are null is there nothing to delete.
            if ((workflow.Build_DeploymentPlan_Id == null) && (workflow.BuildImporterTemplate_Configuration == null))
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Note,
                        new P("There is no build step for this workflow.") 
                    ),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
            }
            else
            {
                var btnDelete = new PostBackButtonLink
                {
                    InnerText = "Yes, Delete Build Step",
                };
                btnDelete.Click += (s, e) =>
                    {
                        // Passing null for both values after the workflow id removes the build
                        // step, whichever kind it was.
                        StoredProcs
                            .Workflows_SetBuildStep(this.WorkflowId, null, null)
                            .Execute();
                        // Clears WebUserContext's cache only after the update has executed.
                        WebUserContext.InvalidateCache();
                        this.CloseModalWindow(true);
                    };

                this.MainContent.Add(
                    new InfoBox(
                            InfoBox.InfoBoxTypes.Warning,
                            new P("Deleting this build step could break future deployments. Are you sure you want to do this? This action cannot be undone.")
                    ),
                    new ActionButtonContainer(
                        btnDelete,
                        new CloseModalButtonLink()
                    )
                );
            }
        }
    }
}
