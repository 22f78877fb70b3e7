/*
 * Shows a modal confirmation for deleting one repository monitor, chosen by the
 * RepositoryMonitorId query-string value. Rendering loads the monitor to show its name and adds a
 * delete button. That button's postback handler deletes by the same id and then closes the modal.
 * The privilege check loads the monitor separately and picks the required privilege from whether
 * the monitor belongs to an application.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors
{
    [CanonicalUrl("/administration/repository-monitors/delete")]
    [ModalPage(MinimumHeight = 300)]
    [PageTitle("Delete Repository Monitor")]
    internal sealed class DeleteRepositoryMonitorPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int RepositoryMonitorId { get; set; }

        public static string BuildUrl(int repositoryMonitorId) => HttpArgumentProvider.BuildUrl<DeleteRepositoryMonitorPage>(Arg("RepositoryMonitorId", repositoryMonitorId));

        protected override async Task CreateChildControlsAsync()
        {
            var monitor = (await new DB.Context().RepositoryMonitors_GetRepositoryMonitorAsync(this.RepositoryMonitorId)).RepositoryMonitors_Extended.FirstOrDefault();
            // When no monitor matches the id, the page adds no content at all, so there is no
            // warning and no buttons.
            if (monitor == null)
                return;

            this.Title = "Delete " + monitor.RepositoryMonitor_Name + " Repository Monitor";

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the \"" + monitor.RepositoryMonitor_Name + "\" repository monitor?")
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Delete Repository Monitor",
                        ClickAsync = async () =>
                        {
                            // The delete runs only on postback and works by id without loading the
                            // monitor again; the modal closes only after the delete call
                            // completes.
                            await new DB.Context().RepositoryMonitors_DeleteRepositoryMonitorAsync(this.RepositoryMonitorId);
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }


        void IPrivilegesValidator.ValidatePrivileges()
        {
            var appid = DB.RepositoryMonitors_GetRepositoryMonitor(this.RepositoryMonitorId).RepositoryMonitors_Extended.FirstOrDefault()?.Application_Id;
            // A missing monitor and a monitor with no application id both land in this branch and
            // need the global configuration privilege; otherwise the settings privilege is checked
            // against the monitor's own application.
            if (appid == null)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Admin_ConfigureBuildMaster);
            else
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ModifyApplicationSettings, applicationId: appid);
        }
    }
}
