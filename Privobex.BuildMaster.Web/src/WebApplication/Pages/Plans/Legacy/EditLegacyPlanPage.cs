/*
 * Popup page that hosts the legacy deployment plan editor and copies its query-string arguments
 * onto it. DeploymentPlanId must be present. The application, workflow and step sequence are
 * optional and are passed on as null when missing.
 */
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using CoreLayout = Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans.Legacy
{
    [ModalPage]
    [CanonicalUrl("/legacy-plans/edit")]
    [Tag("deployment-plans"), Tag("actions")]
    [ApplicationNavigationCategory(CoreLayout.PrimaryApplicationNavigationCategory.DeploymentPlans)]
    internal sealed class EditLegacyPlanPage : BuildMasterPage
    {
        /// <summary>
        /// Every parameter here is nullable, yet the page declares DeploymentPlanId as required. A
        /// URL meant to open this page needs a plan id.
        /// </summary>
        public static string BuildUrl(int? applicationId = null, int? deploymentPlanId = null, int? workflowId = null, int? stepSequence = null)
        {
            return HttpArgumentProvider.BuildUrl<EditLegacyPlanPage>(Arg(nameof(ApplicationId), applicationId), Arg(nameof(DeploymentPlanId), deploymentPlanId), Arg(nameof(WorkflowId), workflowId), Arg(nameof(StepSequence), stepSequence));
        }

        [QueryStringArgument]
        public int DeploymentPlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? WorkflowId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? StepSequence { get; set; }

        /// <summary>
        /// Uses the popup window master page rather than the standard layout.
        /// </summary>
        protected override FauxMasterPage FauxMasterPage => FauxMasterPages.PopupWindowPage;

        protected override void CreateChildControls()
        {
            // StepSequence is handed to the editor under the name WorkflowStepSequence.
            base.MainContent.Add(
                new LegacyPlanEditor
                {
                    DeploymentPlanId = this.DeploymentPlanId,
                    ApplicationId = this.ApplicationId,
                    WorkflowId = this.WorkflowId,
                    WorkflowStepSequence = this.StepSequence
                }
            );
        }
    }
}
