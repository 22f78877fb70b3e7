/*
 * Renders an application's automatic build triggers view: a navigation banner, a tab strip with
 * Triggers marked selected, the trigger table, and a button that opens a modal for creating a
 * trigger. The table receives the static RefreshRepositoryMonitor method as its refresh callback,
 * so that server-side handler is reached by an AJAX call from the page, not by a postback. The
 * create button stays in the markup but is hidden unless the user has either the
 * trigger-administration task or the configuration task for this application.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.Serialization;
using Privobex.BuildMaster.Applications.ImportExport;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Automatic Build Triggers")]
    [ApplicationCanonicalUrl("/automatic-build-triggers")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Applications_View)]
    internal sealed class ApplicationAutomaticBuildTriggersPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Uses the shared base builder keyed on this page type, so the Triggers tab below links
        /// back to this same page.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationAutomaticBuildTriggersPage>(applicationId);

        protected override void CreateChildControls()
        {
            // The tab order is fixed here; only the second tab passes true, which marks Triggers
            // as the current tab.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, "Automatic Build Triggers"),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds", ListBuildsPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Triggers", BuildUrl(this.ApplicationId), true),
                        new Tab("Deployments", ExecutionHistoryPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Unit Tests", Builds.BuildTestResultsPage.BuildUrl(this.ApplicationId), false)
                    ),
                    new AutomaticBuildTriggerTable(RefreshRepositoryMonitor) { ApplicationId = this.ApplicationId, HideScope = true },
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectBuildTriggerPage.BuildUrl(this.ApplicationId), "Create New Build Trigger")
                        {
                            RefreshOnClose = true,
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Administration_AutomaticBuildTriggers, applicationId: this.ApplicationId) || WebUserContext.CanPerformTask(BuildMasterSecuredTask.Applications_Configuration, applicationId: this.ApplicationId)
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Exposed as an AJAX endpoint, so the repository monitor id arrives from the client and
        /// has to be checked before anything runs.
        /// </summary>
        [AjaxMethod]
        public static void RefreshRepositoryMonitor(int repositoryMonitorId)
        {
            // FirstOrDefault gives null when no extended row matches the id, and the
            // null-conditional accesses below then pass null group and application ids to the
            // check.
            var repositoryMonitor = DB.RepositoryMonitors_GetRepositoryMonitor(repositoryMonitorId).RepositoryMonitors_Extended.FirstOrDefault();
            // Requires the configuration task scoped to the monitor's own application group and
            // application, not to the page's ApplicationId.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Applications_Configuration, applicationGroupId: repositoryMonitor?.ApplicationGroup_Id, applicationId: repositoryMonitor?.Application_Id);

            // Placed after the privilege check so the check always comes first.
            ServiceUtil.RunRepositoryMonitorExecuter(repositoryMonitorId);
        }
    }
}
