/*
 * Shows a modal asking whether to delete one webhook, chosen by the WebhookId query argument.
 * Privilege validation reads the hook synchronously to decide which task to require from its
 * application scope. Rendering reads it again asynchronously to show its name. Pressing the delete
 * button posts back, deletes the record by ID and then closes the modal.
 */
using System;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks
{
    [ModalPage( MinimumHeight = 300 )]
    [PageTitle( "Delete Webhook" )]
    [CanonicalUrl( "/administration/webhooks/delete" )]
    internal sealed class DeleteWebhookPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int WebhookId { get; set; }

        /// <summary>
        /// Produces the link that the application webhooks table puts behind each row's delete
        /// button, carrying only the ID.
        /// </summary>
        public static string BuildUrl( int webhookId ) => HttpArgumentProvider.BuildUrl<DeleteWebhookPage>( Arg( "WebhookId", webhookId ) );

        protected override async Task CreateChildControlsAsync()
        {
            // An unknown ID renders an empty modal with no delete button.
            var webhookExtended = await new Context( false ).Webhooks_GetWebhookAsync( this.WebhookId );
            if ( webhookExtended == null )
                return;

            // Replaces the attribute title with the stored name, so a hook named "deploy-main"
            // gets "Delete deploy-main Webhook".
            this.Title = "Delete " + webhookExtended.Webhook_Name + " Webhook";

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the \"" + webhookExtended.Webhook_Name + 
                    "\" webhook?") ),
                new ActionButtonContainer(
                    new PostBackButtonLink
                    {
                        InnerText = "Delete Webhook",
                        ClickAsync = async () =>
                        {
                            // Uses the query-string ID, not the name loaded at render time, so the
                            // delete always targets the requested webhook.
                            await new Context( false ).Webhooks_DeleteWebhookAsync( this.WebhookId );
                            // Runs only after the awaited delete returns, so a delete that throws
                            // leaves the modal open.
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Hooks bound to an application need ApplicationsManage on that application. System-level
        /// hooks, and IDs that do not exist, need administrator access.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            // Uses the synchronous data call, separate from the Context used during rendering.
            var webhook = DB.Webhooks_GetWebhook( this.WebhookId );
            // Testing for null first means an unknown ID falls to the administrator branch instead
            // of being dereferenced.
            if ( webhook != null && webhook.Application_Id != null )
                WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.ApplicationsManage, applicationId: webhook.Application_Id );
            else
                WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.AdministratorAccess );
        }
    }
}
