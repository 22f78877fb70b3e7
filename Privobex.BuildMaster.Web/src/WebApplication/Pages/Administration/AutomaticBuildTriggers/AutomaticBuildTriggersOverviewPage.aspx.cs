/*
 * Shows the automatic build trigger administration page: a breadcrumb, a table of every trigger
 * including inactive ones, and two modal buttons. One button opens the trigger type picker and the
 * other goes straight to the scheduled job editor. The table receives RefreshRepositoryMonitor as
 * its callback, so a refresh request from a row arrives at that Ajax method with the monitor's id.
 * Both buttons set RefreshOnClose, so the page reloads after either modal closes and the table can
 * show a newly created trigger.
 */
using System.Web;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Extensibility.ResourceMonitors;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks;
using Privobex.Security;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers
{
    /// <summary>
    /// The two alternate URLs, the repository monitor and webhook admin paths, resolve to this
    /// page, and the automatic-build-triggers path is the canonical one.
    /// </summary>
    [PageTitle("Automatic Build Triggers")]
    [AlternateUrl("/administration/repository-monitors")]
    [AlternateUrl("/administration/webhooks")]
    [CanonicalUrl("/administration/automatic-build-triggers")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminEventHandlersEdit)]
    internal sealed class AutomaticBuildTriggersOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<AutomaticBuildTriggersOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            // The last breadcrumb entry has an empty URL, so the page's own title is the final
            // crumb after the Admin link.
            base.MainContent.Add(
                new BreadcrumbBanner
                {
                    {  "Admin", AdministrationOverviewPage.BuildUrl() },
                    {  this.Title, "" }
                },
                new Privobex.Web.Controls.Layout.ContentContainer(
                    new BuildMaster.Web.WebApplication.Controls.AutomaticBuildTriggerTable(RefreshRepositoryMonitor)
                    {
                        IncludeInactive = true
                    },
                    new ActionButtonContainer
                    (
                        new OpenModalButtonLink(SelectBuildTriggerPage.BuildUrl(), "Create New Build Trigger")
                        {
                            RefreshOnClose = true
                        },
                        new OpenModalButtonLink(EditRepositoryMonitorPage.BuildUrl(typeof(ScheduledJobMonitor)), "Create New Scheduled Job")
                        {
                            RefreshOnClose = true
                        }
                    )));
        }

        [AjaxMethod]
        public static void RefreshRepositoryMonitor(int repositoryMonitorId)
        {
            // The privilege is checked again inside the Ajax call itself, and nothing is started
            // for the given monitor id unless that check passes.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.AdminEventHandlersEdit);
            ServiceUtil.RunRepositoryMonitorExecuter(repositoryMonitorId);
        }
    }
}
