/*
 * Shows a modal confirmation for deleting one repository monitor, chosen by the id in the query
 * string. The page loads the monitor and calls it a scheduled job or a repository monitor,
 * depending on an attribute of its deserialized configuration type. It then shows a warning with a
 * delete button and a close button. Access is checked against the monitor's application, or
 * against global configuration when the monitor has no application.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Security;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers
{
    [CanonicalUrl("/administration/repository-monitors/delete")]
    [PageTitle("Delete Repository Monitor")]
    [ModalPage(MinimumHeight = 300)]
    internal sealed class DeleteRepositoryMonitorPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Filled from the query string argument of the same name that BuildUrl writes.
        /// </summary>
        [QueryStringArgument]
        public int RepositoryMonitorId { get; set; }

        public static string BuildUrl(int repositoryMonitorId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteRepositoryMonitorPage>(Arg("RepositoryMonitorId", repositoryMonitorId));
        }

        protected async override Task CreateChildControlsAsync()
        {
            var result = await new Context(false).RepositoryMonitors_GetRepositoryMonitorAsync(this.RepositoryMonitorId);
            var repositoryMonitor = result.RepositoryMonitors_Extended.FirstOrDefault();
            // An unknown id leaves the page without content or buttons.
            if (repositoryMonitor == null)
                return;

            // The leading space lets the label be appended straight to the name, so a monitor
            // named "Nightly" is titled "Delete Nightly Repository Monitor".
            var monitorType = " Repository Monitor";
            try
            {
                var configuration = Persistence.DeserializeFromPersistedObjectXml(repositoryMonitor.RepositoryMonitor_Configuration);
                var attributes = configuration.GetType().GetCustomAttribute<RepositoryMonitorPropertiesAttribute>();
                if (attributes != null && attributes.UseScheduleUI)
                    monitorType = " Scheduled Job";
            }
            catch { }

            this.Title = "Delete " + repositoryMonitor.RepositoryMonitor_Name + monitorType;

            this.MainContent.Add(
                InfoBox.Warning(new P("Are you sure you want to delete the \"" + repositoryMonitor.RepositoryMonitor_Name + "\" " + monitorType.ToLower() + "?")),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Delete" + monitorType,
                        ClickAsync = async () =>
                        {
                            // Deletes by the query-string id, so the action targets the same
                            // monitor the privileges were checked for.
                            await new Context(false).RepositoryMonitors_DeleteRepositoryMonitorAsync(RepositoryMonitorId);
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // The result is null both when the monitor is missing and when it has no application,
            // and both cases require the global privilege.
            int? applicationId = DB.RepositoryMonitors_GetRepositoryMonitor(this.RepositoryMonitorId).RepositoryMonitors_Extended.FirstOrDefault()?.Application_Id;
            if (!applicationId.HasValue)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageGlobalConfiguration);
            else
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageApplicationConfiguration, applicationId: applicationId);
        }
    }
}
