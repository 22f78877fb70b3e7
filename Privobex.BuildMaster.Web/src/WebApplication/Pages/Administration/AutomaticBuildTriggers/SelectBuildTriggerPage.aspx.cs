/*
 * Lets a user pick which kind of automatic build trigger to create, listing repository monitor and
 * webhook extension components and linking each one to its editor page. An optional ApplicationId
 * narrows both the list and the privilege check to that application, and it is passed on in every
 * editor URL. When exactly one trigger type is available, the picker is skipped and the request is
 * redirected straight to that editor. When none is available, an info box points the user to
 * installing an extension.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Web;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Webhooks;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks;
using Privobex.Extensibility;
using Privobex.Security;
using ScheduledJobMonitor = Privobex.BuildMaster.Extensibility.ResourceMonitors.ScheduledJobMonitor;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InstallExtensionsPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers
{
    [PageTitle("Create Build Trigger")]
    [ModalPage(MinimumHeight = 400)]
    [CanonicalUrl("/administration/automatic-build-triggers/select")]
    internal sealed class SelectBuildTriggerPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Null means a system-wide trigger. A value scopes the listed types, the privilege check
        /// and the editor links to that application.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int? applicationId = null)
        {
            return HttpArgumentProvider.BuildUrl<SelectBuildTriggerPage>(SimplePageBase.Arg("ApplicationId", applicationId));
        }

        protected override void CreateChildControls()
        {
            // For an application, monitor types whose attribute marks them SystemOnly are removed,
            // while with no ApplicationId every monitor type passes. The scheduled job monitor is
            // always removed because the overview page has its own button for it. Webhooks are
            // appended without filtering, and the whole list is sorted by name, falling back to
            // the type name when Name is null.
            var triggers = ExtensionsManager.GetComponentsByBaseClass<RepositoryMonitor>()
                .Where(m => !this.ApplicationId.HasValue || m.ComponentType.GetCustomAttribute<RepositoryMonitorPropertiesAttribute>()?.SystemOnly != true)
                .Where(m => m.ComponentType != typeof(ScheduledJobMonitor))
                .Concat(ExtensionsManager.GetComponentsByBaseClass<Webhook>())
                .OrderBy(m => m.Name ?? m.ComponentType.Name)
                .ToList();

            // A single option leaves nothing to choose, so the user is sent directly to that
            // editor and building the page stops here.
            if (triggers.Count == 1)
            {
                this.RedirectAndCompleteRequest(GetUrl(triggers[0]));
                return;
            }

            this.MainContent.Add(
                new InfoBox(new P("There are no repository monitors or webhooks available. Install the ", new A(InstallExtensionsPage.BuildUrl("Git"), "Git extension"), " to enable them."))
                {
                    // The info box is always added but is visible only when the list is empty, in
                    // which case the pick list below has no items.
                    Visible = triggers.Count == 0
                },
                ItemPickList.Create(
                    triggers,
                    i => (i.Name??i.ComponentType.Name) + GetTypeDisplay(i),
                    i => i.Description,
                    i => this.GetUrl(i)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // Without an application, the admin-wide privilege is required. With one, the
            // application-level privilege is checked for that id only.
            if (!this.ApplicationId.HasValue)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.AdminEventHandlersEdit);
            }
            else
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ApplicationEventHandlersEdit, applicationId: this.ApplicationId);
            }
        }

        private string GetUrl(ExtensionComponent trigger)
        {
            // Choosing the editor depends on the component's base type. Any type other than
            // RepositoryMonitor or Webhook throws rather than producing a URL.
            if (trigger.ComponentBaseType == typeof(RepositoryMonitor))
            {
                return EditRepositoryMonitorPage.BuildUrl(trigger.ComponentType, this.ApplicationId);
            }
            else if (trigger.ComponentBaseType == typeof(Webhook))
            {
                return EditWebhookPage.BuildUrl(trigger.ComponentType, this.ApplicationId);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        internal static string GetTypeDisplay(ExtensionComponent trigger)
        {
            var attr = trigger.ComponentType.GetCustomAttribute<RepositoryMonitorPropertiesAttribute>();
            // Monitors that use the schedule UI get no suffix at all, whatever their base type.
            // Any other type that is neither a monitor nor a webhook throws.
            if (attr?.UseScheduleUI == true)
                return "";

            if (trigger.ComponentBaseType == typeof(RepositoryMonitor))
            {
                return " Repository Monitor";
            }

            if (trigger.ComponentBaseType == typeof(Webhook))
            {
                return " Webhook Monitor";
            }

            throw new NotImplementedException();
        }
    }
}
