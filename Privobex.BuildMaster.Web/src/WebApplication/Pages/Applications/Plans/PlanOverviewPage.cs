/*
 * Renders the deployment plans page for one application and builds links that can jump to a single
 * workflow step on it. When the user may view deployment plans in none of the application's
 * environments, the page shows an error box with a link to workflow setup. Otherwise it shows a
 * breadcrumb and the plan editor for the application.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    /// <summary>
    /// Displays the DeploymentPlan page.
    /// </summary>
    [Tag("deployment-plans")]
    [Tag("actions")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.DeploymentPlans)]
    [ApplicationCanonicalUrl("/plans")]
    internal sealed class PlanOverviewPage : ApplicationPageBase
    {
        /// <summary>
        /// Shorthand for a link to the page itself, with no step fragment.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildUrl(applicationId, null, null);
        }

        /// <summary>
        /// The fragment picks the step: BuildUrl(3, 7, 2) ends in "#step-7-2", and BuildUrl(3, 7,
        /// null) ends in "#step-7-build". A workflowStep given without a workflowId is ignored, so
        /// only the base URL comes back.
        /// </summary>
        public static string BuildUrl(int applicationId, int? workflowId, int? workflowStep)
        {
            var baseUrl = ApplicationPageBase.BuildBaseUrl<PlanOverviewPage>(applicationId);

            if (workflowId.HasValue && workflowStep.HasValue)
            {
                return baseUrl + "#step-" + workflowId + "-" + workflowStep;
            }
            else if (workflowId.HasValue)
            {
                return baseUrl + "#step-" + workflowId + "-build";
            }

            return baseUrl;
        }

        /// <summary>
        /// Chooses between the error box and the editor, based only on which environments the
        /// current user may view.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Title = this.ApplicationName + " Deployment Plans";

            // Keeps only the environments where the user holds DeploymentPlanView for this
            // application. The error box below therefore also appears when environments exist but
            // none are visible to this user.
            bool hasAnyEnvironments = Data.StoredProcs.Environments_GetEnvironments(this.ApplicationId).Execute()
                .Where(e => WebUserContext.CanPerformTask(SecuredTask.DeploymentPlanView, null, this.ApplicationId, e.Environment_Id, null) )
                .ToList().Count > 0;

            if (!hasAnyEnvironments)
            {
                this.MainContent.Add(new InfoBox(
                    InfoBox.InfoBoxTypes.Error,
                    new P("There are no workflow steps set up for this application. Visit the Manage Deployment Workflows page to add environments to this application's workflow."),
                    new ActionButtonContainer(
                        new ButtonLink
                        {
                            InnerText = "Create or Edit Workflow",
                            Href = WorkflowsOverviewPage.BuildUrl(applicationId: this.ApplicationId)
                        }
                    )
                ));
            }
            else
            {
                // The last breadcrumb entry gets an empty URL, so the current page is the trail's
                // final item.
                this.MainContent.Add(
                    new Breadcrumb() { { this.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId) }, { "Deployment Plans", string.Empty } },
                    new DeploymentPlanEditor() { ApplicationId = this.ApplicationId }
                );
            }
        }
    }
}
