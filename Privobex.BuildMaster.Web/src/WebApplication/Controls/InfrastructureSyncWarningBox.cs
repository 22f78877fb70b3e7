/*
 * Shows a notice that servers, roles and environments are synchronized from an external source. It
 * includes a link to the administration overview and a button that dismisses the notice. The
 * button calls HideBanner through an action handler, and clearing that setting makes the
 * constructor hide the box on later page loads.
 */
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class InfrastructureSyncWarningBox : InfoBox
    {
        public InfrastructureSyncWarningBox()
        {
            // Visible only when sync is enabled, the banner has not been dismissed, and the user
            // may configure agents.
            this.Visible = BuildMasterConfig.InfrastructureSync.Enabled
                && BuildMasterConfig.InfrastructureSync.ShowBanner
                && Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.AgentsConfigure);

            this.BoxType = InfoBoxType.None;
            this.Controls.Add(
                new P("Automatic infrastructure synchronization is enabled, therefore servers, roles, and environments",
                    " are automatically synchronized from an external source and must be edited there. Visit the",
                    " ", new A(AdministrationOverviewPage.BuildUrl(), "Administration Overview page"), " to modify synchronization settings."
                ),
                new ActionButtonContainer(new ActionButtonLink(ActionHandlerDirective.Create(HideBanner), "Don't Show Again"))
            );
        }

        [AjaxMethod]
        private static void HideBanner()
        {
            // The privilege check runs before the write, and dismissing requires the admin task
            // rather than the agents task used for visibility. The setting takes no user, so
            // clearing it hides the box for everyone.
            Web.Security.WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Admin_ConfigureBuildMaster);
            BuildMasterConfig.InfrastructureSync.ShowBanner = false;
        }
    }
}
