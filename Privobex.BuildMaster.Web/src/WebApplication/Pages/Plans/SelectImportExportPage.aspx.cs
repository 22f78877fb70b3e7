/*
 * Builds a modal page that offers ways to import or export a deployment plan or action group, each
 * as a pick-list entry with a title, description and link. Every link carries this page's current
 * plan, workflow and step or environment context on to its target page or handler. Entries whose
 * Visible flag is false are dropped before rendering, and a close button sits under the list.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/select-import-export")]
    [ModalPage(Width = 600, Height = 450)]
    [PageTitle("Import or Export Deployment Plan")]
    [Tag("deployment-plans")]
    internal sealed class SelectImportExportPage : DeploymentPlanPageBase
    {
        /// <summary>
        /// Each query argument is named with nameof of the matching property, so the names stay in
        /// step with the properties this page reads its context from.
        /// </summary>
        public static string BuildUrl(int? deploymentPlanId = null, int? workflowId = null, int? workflowStepSequence = null)
        {
            return BuildBaseUrl<SelectImportExportPage>(Arg(nameof(DeploymentPlanId), deploymentPlanId), Arg(nameof(WorkflowId), workflowId), Arg(nameof(WorkflowStepSequence), workflowStepSequence));
        }

        /// <summary>
        /// The options are anonymous objects filtered on Visible, so ItemPickList receives only the
        /// entries that apply; the three selectors then pull text, description and link from each.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                ItemPickList.Create(
                    new[] {
                        new 
						{
                            Text = "Import Deployment Plan from XML",
                            Description = string.Format("Import a deployment plan from a .bmxplan file and replace the existing deployment plan."),
                            Href = ImportPlanPage.BuildUrl(this.DeploymentPlanId, this.WorkflowId, this.WorkflowStepSequence),
                            Visible = true
                        },
                    new
                        {
                            Text = "Export Deployment Plan as XML",
                            Description = string.Format("Export this deployment plan to a .bmxplan file to be imported at a later time or by another system."),
                            Href = ExportPlanHandler.BuildUrl(this.DeploymentPlanId ?? 0, this.WorkflowId, this.EnvironmentId),
                            Visible = this.DeploymentPlanId != null
                        },
                    new
                        {
                            Text = "Import Action Group via Copy",
                            Description = "Import an existing action group into this deployment plan from another deployment plan by copying the action group.",
                            Href = ImportActionGroupPage.BuildUrl(DeploymentPlanId, WorkflowId, WorkflowStepSequence),
                            Visible = true
                        },
                    new
                        {
                            Text = "Import Action Group via Link",
                            Description = "Import an existing action group into this deployment plan from another deployment plan, and link the actions and details of both groups.",
                            Href = ImportActionGroupPage.BuildUrl(DeploymentPlanId, WorkflowId, WorkflowStepSequence, true),
                            Visible = true
                        }
                     }.Where(t => t.Visible),
                     g => g.Text,
                     g => g.Description,
                     g => g.Href),
                     new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
