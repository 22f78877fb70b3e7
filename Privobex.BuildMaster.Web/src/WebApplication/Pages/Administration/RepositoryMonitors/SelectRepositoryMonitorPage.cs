/*
 * Lets a user pick which kind of repository monitor to create, optionally for one application. It
 * gathers every RepositoryMonitor component from the loaded extensions, sorted by display name.
 * When exactly one kind exists, it skips the list and redirects straight to the edit page. Each
 * choice leads to the edit page for that component type, carrying the application id along. The
 * privilege check depends on whether that optional query-string id is present.
 */
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Extensibility;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using Privobex.Common.WebApplication.Pages.Administration.Extensions;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors
{
    [CanonicalUrl("/administration/repository-monitors/select")]
    [PageTitle("Create Repository Monitor")]
    [ModalPage(MinimumHeight = 400)]
    internal sealed class SelectRepositoryMonitorPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// The value is null when the query string omits it, and it is passed unchanged into every
        /// edit-page URL built here.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns>URL.</returns>
        public static string BuildUrl(int? applicationId = null) => HttpArgumentProvider.BuildUrl<SelectRepositoryMonitorPage>(Arg("ApplicationId", applicationId));

        /// <summary>
        /// Creates child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // When Name is null the component type name is used instead, both for sorting here and
            // for the pick-list labels below.
            var repositoryMonitors = ExtensionsManager.GetComponentsByBaseClass<RepositoryMonitor>().OrderBy(m => m.Name ?? m.ComponentTypeName).ToList();
            // With exactly one monitor kind there is nothing to choose, so the request ends in a
            // redirect and nothing below it runs.
            if (repositoryMonitors.Count == 1)
            {
                this.RedirectAndCompleteRequest(EditRepositoryMonitorPage.BuildUrl(repositoryMonitors[0].ComponentType, this.ApplicationId));
                return;
            }

            this.MainContent.Add(
                new InfoBox(new P("There are no repository monitors available. Install the ", new A(InstallExtensionsPage.BuildUrl("Git"), "Git extension"), " to enable them."))
                {
                    // The box is always added but is only visible when no monitor kinds exist, and
                    // in that case the pick list below is empty.
                    Visible = repositoryMonitors.Count == 0
                },
                ItemPickList.Create(repositoryMonitors, i => i.Name ?? i.ComponentTypeName, i => i.Description, i => EditRepositoryMonitorPage.BuildUrl(i.ComponentType, this.ApplicationId)),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // Without an application id, the global RepositoryMonitor_Manage task is required.
            // With one, Application_Manage on that application is checked instead.
            if (this.ApplicationId == null)
            {
                BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.RepositoryMonitor_Manage);
                return;
            }

            BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(
                Privobex.Security.BuildMasterSecuredTask.Application_Manage,
                applicationId: this.ApplicationId
            );
        }
    }
}
