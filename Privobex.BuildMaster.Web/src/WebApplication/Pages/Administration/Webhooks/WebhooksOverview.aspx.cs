/*
 * Renders the webhooks administration page: a table of the webhooks returned by the data call,
 * tabs that switch to repository monitors, and a button that opens the webhook type picker. Each
 * row links the name to the edit modal and shows the hook's inbound URL, the display name of its
 * type read from the stored configuration, its scope, and a delete button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors;
using Privobex.BuildMaster.Webhooks;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks
{
    [CanonicalUrl("/administration/webhooks")]
    [PageTitle("Webhooks")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Admin_ConfigureBuildMaster)]
    internal sealed class WebhooksOverviewPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<WebhooksOverviewPage>();

        protected override async Task CreateChildControlsAsync()
        {
            var db = new DB.Context();
            // Sorting a boolean in descending order puts true first, so active webhooks come
            // before the rest; a null Active_Indicator counts as not active. Names are in
            // ascending order within each group.
            var webhooks = (await db.Webhooks_GetWebhooksAsync(true)).OrderByDescending(m => m.Active_Indicator == true).ThenBy(m => m.Webhook_Name).ToList();

            var table = new StyledTable(
                new StyledTableHeaderRow("Name", "Url", "Type", "Scope", new StyledTableHeaderCell())
            );
            foreach (var webhook in webhooks)
            {
                table.Rows.Add(new StyledTableRow(
                    new ModalHyperLink(webhook.Webhook_Name) { Href = EditWebhookPage.BuildUrl(webhook.Webhook_Id) },
                    GetUrl(webhook),
                    GetDescription(webhook),
                    GetScope(webhook),
                    new ActionButtonContainer(
                        new SmallDeleteButton
                        {
                            Href = DeleteWebhookPage.BuildUrl(webhook.Webhook_Id)
                        }
                    )
                ));
            }
            // The placeholder cell spans all five header columns so the message fills the whole
            // row.
            if (webhooks.Count == 0)
            {
                table.Rows.Add(new StyledTableRow(
                    new StyledTableCell("There are no webhooks configured.")
                    {
                        ColumnSpan = 5
                    }
                ));
            }

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    "Webhooks"
                },
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Hooks", WebhooksOverviewPage.BuildUrl(), true),
                        new Tab("Monitors", RepositoryMonitorsOverviewPage.BuildUrl())
                    ),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectWebhookPage.BuildUrl(), "Create Webhook")
                    )
                )
            );
        }

        private static object GetDescription(Webhooks_Extended webhook)
        {
            try
            {
                // Any failure here, whether deserializing the stored XML or casting it to Webhook,
                // is caught, so one bad configuration shows an error in its own cell instead of
                // failing the whole page.
                var config = (Webhook)Persistence.DeserializeFromPersistedObjectXml(webhook.Webhook_Configuration);
                // The type shown is the DisplayName attribute of the concrete webhook class; when
                // that attribute is absent, the null-conditional gives null.
                return new LiteralHtml(config.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName, true);
            }
            catch (Exception ex)
            {
                return InfoBlock.Error("Error: " + ex.Message);
            }
        }

        private static object GetScope(Webhooks_Extended webhook) => AH.CoalesceString(webhook.Application_Name, "all applications");

        /// <summary>
        /// All trailing slashes are trimmed from the base URL first, so a base ending in '/' and a
        /// webhook named 'my hook' give base + '/api/hooks/my%20hook'; a null BaseUrl leaves a
        /// relative path that starts at '/api/hooks/'.
        /// </summary>
        private static string GetUrl(Webhooks_Extended webhook) => BuildMasterConfig.System.BaseUrl?.TrimEnd('/') + "/api/hooks/" + Uri.EscapeUriString(webhook.Webhook_Name);
    }
}
