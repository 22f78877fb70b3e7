/*
 * Shows a modal that lists the branch states of one repository monitor, chosen by the
 * RepositoryMonitorId query argument. One lazily evaluated lookup is shared by the privilege check
 * and the page build, so the lookup runs at most once per page instance. Privileges depend on the
 * monitor's scope. A monitor tied to an application or application group needs the read-only
 * privilege for that scope; otherwise the create/edit privilege is required. If no monitor row is
 * found, the page closes the modal without rendering.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Plans;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RepositoryMonitors;
using System.Threading;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Extensibility.SecureResources;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using BuildMasterSecuredTask = Privobex.Security.BuildMasterSecuredTask;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.RepositoryMonitors
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 400)]
    [CanonicalUrl("/repository-monitors/states")]
    internal sealed class RepositoryMonitorStatesPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// The lambda reads RepositoryMonitorId when Value is first used, not at construction, so
        /// it sees the bound query argument.
        /// </summary>
        private readonly System.Lazy<DB.Outputs.RepositoryMonitors_GetRepositoryMonitor> getMonitor;

        public RepositoryMonitorStatesPage()
        {
            this.getMonitor = new System.Lazy<DB.Outputs.RepositoryMonitors_GetRepositoryMonitor>(() => DB.RepositoryMonitors_GetRepositoryMonitor(this.RepositoryMonitorId));
        }

        public void ValidatePrivileges()
        {
            var monitorData = getMonitor.Value;
            // The null-conditional chain leaves the monitor null when the lookup yields no output
            // or no rows. In that case both IDs are null and the create/edit check applies.
            var monitor = monitorData?.RepositoryMonitors_Extended.FirstOrDefault();

            var appId = monitor?.Application_Id;
            var appGroupId = monitor?.ApplicationGroup_Id;
            
            if (!(appId.HasValue || appGroupId.HasValue))
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.OpenRepositoryMonitorCreateEditModal);
            }
            else
            {
                // The group and application IDs are passed so the read-only privilege is checked
                // against this monitor's own scope.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.OpenRepositoryMonitorReadOnlyModal, appGroupId, appId);
            }
        }

        public static string BuildUrl(int repositoryMonitorId)
        {
            return HttpArgumentProvider.BuildUrl<RepositoryMonitorStatesPage>(
                Arg("RepositoryMonitorId", repositoryMonitorId)
            );
        }

        [QueryStringArgument]
        public int RepositoryMonitorId { get; set; }

        protected override void CreateChildControls()
        {
            var monitorData = getMonitor.Value;
            var monitor = monitorData?.RepositoryMonitors_Extended.FirstOrDefault();
            // An unknown or missing monitor closes the modal instead of rendering an empty
            // summary.
            if (monitor == null)
            {
                this.CloseModalWindow();
                return;
            }
            
            this.Title = monitor.RepositoryMonitor_Name + " Repository Monitor Branches";

            // The first extended row is passed with the full state list; ShowHeader turns on the
            // summary's header.
            this.MainContent.Add(
                new BranchSummary(monitorData.RepositoryMonitors_Extended.First(), monitorData.RepositoryMonitorStates, null)
                {
                    ShowHeader = true
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
