/*
 * Modal confirmation that, when its button is pressed, clears the OtterScript stored for the
 * deployment plan named in the query string and then closes itself. Until then it shows only a
 * warning and the button pair.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage]
    [PageTitle("Restore Legacy Deployment Plan")]
    [CanonicalUrl("/plans/restore-legacy-plan")]
    internal sealed class RestoreLegacyDeploymentPlanPage : BuildMasterPage
    {
        /// <summary>
        /// Filled from the DeploymentPlanId query-string value that BuildUrl writes.
        /// </summary>
        [QueryStringArgument]
        public int DeploymentPlanId { get; set; }

        public static string BuildUrl(int deploymentPlanId)
        {
            return BuildBaseUrl<RestoreLegacyDeploymentPlanPage>(Arg("DeploymentPlanId", deploymentPlanId));
        }

        protected override void CreateChildControls()
        {
            var restoreButton = new PostBackButtonLink { InnerText = "Restore Legacy Plan" };
            restoreButton.Click += (s, e) =>
                {
                    // Passing null as the script is what removes the OtterScript, and nothing else
                    // about the plan is changed here.
                    StoredProcs.Plans_SetOtterScript(this.DeploymentPlanId, null).Execute();
                    CloseModalWindow();
                };
            this.MainContent.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                    new P("Restoring a deployment plan will remove the OtterScript associated with this plan, reverting to the legacy plan.")
                ),
                new ActionButtonContainer(
                    restoreButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
