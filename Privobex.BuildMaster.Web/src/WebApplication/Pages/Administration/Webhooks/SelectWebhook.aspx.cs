/*
 * Lists the available webhook types as a pick list in a modal, and each entry links to the webhook
 * edit page for that type. An optional ApplicationId from the query string is passed on to those
 * links. The same value decides which privilege the page checks.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks
{
    [CanonicalUrl("/administration/webhooks/select")]
    [ModalPage(MinimumHeight = 400)]
    [PageTitle("Create Webhook")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    internal sealed class SelectWebhookPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        public static string BuildUrl(int? applicationId = null) => HttpArgumentProvider.BuildUrl<SelectWebhookPage>(Arg("ApplicationId", applicationId));

        protected override void CreateChildControls()
        {
            // Finds every extension component that derives from Webhook and sorts them by Name, or
            // by the component type name when Name is null; the list entries use the same fallback
            // for their labels.
            var templates = ExtensionsManager.GetComponentsByBaseClass<Privobex.BuildMaster.Webhooks.Webhook>(default(ExtensionComponentFilterOptions))
                .OrderBy(m => m.Name ?? m.ComponentTypeName)
                .ToList();

            this.MainContent.Add(
                ItemPickList.Create(
                    templates,
                    c => c.Name ?? c.ComponentTypeName,
                    c => c.Description,
                    c => EditWebhookPage.BuildUrl(c.ComponentType, this.ApplicationId)
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // With an application id, the user needs application-settings rights for that
            // application; without one, the global configuration privilege applies.
            if (this.ApplicationId != null)
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ModifyApplicationSettings, applicationId: this.ApplicationId);
            else
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Admin_ConfigureBuildMaster);
        }
    }
}
