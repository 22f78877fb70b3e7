/*
 * Removes a workflow in one of three ways, chosen once while the page builds its controls. It
 * loads the workflow and the active releases that use it, limited to one application when
 * ApplicationId is given. A workflow with no application scope and no such releases is deleted
 * after the user confirms. An application-scoped one with none is removed from that application at
 * once. If any active release uses it, the page lists those releases and offers no delete button.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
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
    [ModalPage(Width=600, Height=250)]
    [CanonicalUrl("/workflows/delete")]
    [Tag("workflows")]
    internal sealed class DeleteWorkflowPage : WorkflowsPageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int workflowId, int? applicationId = null)
        {
            return BuildBaseUrl<DeleteWorkflowPage>(Arg("WorkflowId", workflowId), Arg("ApplicationId", applicationId));
        }

        protected override void CreateChildControls()
        {
            // First throws when the workflow id matches nothing, so the page fails before any
            // branch is chosen.
            var workflow = StoredProcs.Workflows_GetWorkflow(this.WorkflowId).Execute().Workflows_Extended.First();
            this.Title = string.Concat("Delete ", workflow.Workflow_Name, " Workflow");

            // The releases are sorted by application name, then by sequence; the branch chosen
            // below depends only on whether this list is empty.
            var releases = StoredProcs.Releases_GetReleasesSlim(this.ApplicationId, ReleaseStatus.Active, null)
                .Enumerate()
                .Where(r => r.Workflow_Id == this.WorkflowId)
                .OrderBy(r => r.Application_Name)
                .ThenBy(r => r.Release_Sequence)
                .ToList();

            if (this.ApplicationId == null && releases.Count == 0)
            {
                // global workflow no releases -- just ask for confirmation
                var btnDelete = new PostBackButtonLink
                {
                    InnerText = "Yes, Delete Workflow"
                };
                // Deletion happens only in this click handler, so nothing is removed until the
                // user posts back the confirmation.
                btnDelete.Click += (s, e) =>
                {
                    StoredProcs.Workflows_DeleteWorkflow(this.WorkflowId).Execute();
                    this.CloseModalWindow(true);
                };

                MainContent.Add(
                    new InfoBox(InfoBox.InfoBoxTypes.Attention,
                        new P("If you delete the ", new B(workflow.Workflow_Name), " workflow, it will affect all releases that are using it. Are you sure you want to do this? This action cannot be undone. "),
                        new P("If you are unsure, consider marking the workflow as inactive instead.")
                    ),
                    new ActionButtonContainer(btnDelete, new CloseModalButtonLink())
                );
            }
            else if (releases.Count == 0)
            {
                // application scope, no active releases -- remove it from the application
                StoredProcs.Workflows_DeleteApplicationWorkflow(this.ApplicationId, this.WorkflowId).Execute();
                // This removal runs while the controls are being built, with no confirmation step,
                // and the modal closes at once.
                CloseModalWindow(true);
            }
            else
            {
                // workflow in use by active releases
                MainContent.Add(
                    new InfoBox(
                        InfoBox.InfoBoxTypes.Warning,
                        new P("The ", new B(workflow.Workflow_Name), " workflow is in use by the following active releases:"),
                        new Ul(releases.OrderByDescending(r => r.Release_Sequence)
                            .Select(r => new Li(this.ApplicationId != null ? r.Release_Name : string.Concat(r.Application_Name, " ", r.Release_Name)))),
                        new P("The workflow cannot be deleted until these releases are canceled or deployed. You can still set the workflow to inactive to hide it from most lists in BuildMaster.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
            }
        }
    }
}
