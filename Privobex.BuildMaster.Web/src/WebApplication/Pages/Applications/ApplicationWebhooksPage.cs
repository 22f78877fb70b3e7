/*
 * Lists the webhooks bound to one application in a table, under the tab strip this page shares
 * with the repository monitors page. Each row shows an edit link, the hook's public URL, its
 * type's display name and a delete button. The edit and delete buttons open the administration
 * webhook modals through their BuildUrl helpers. "Create Webhook" opens the select-webhook modal
 * and passes it this application's ID.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Webhooks;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    /// <summary>
    /// Viewing the list requires ApplicationsManage. Edit and delete then apply their own checks
    /// based on each hook's scope.
    /// </summary>
    [PageTitle("Webhooks")]
    [ApplicationCanonicalUrl( "/webhooks" )]
    [SecuredTaskRequired( BuildMasterSecuredTask.ApplicationsManage )]
    internal sealed class ApplicationWebhooksPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Both tab strips call this to build the "Hooks" tab link.
        /// </summary>
        public static string BuildUrl( int applicationId )
        {
            return BuildBaseUrl<ApplicationWebhooksPage>( applicationId );
        }

        /// <summary>
        /// Every webhook is loaded and then filtered to this application, with active hooks first
        /// and then sorted by name.
        /// </summary>
        protected override async Task CreateChildControlsAsync()
        {
            // The query is materialized with ToList, so the row loop and the Any check below work
            // on one result set and the query runs only once.
            var monitors = ( from m in await new Context( false ).Webhooks_GetWebhooksAsync( true )
                             where m.Application_Id == this.ApplicationId
                             orderby (bool)m.Active_Indicator descending, m.Webhook_Name
                             select m ).ToList();

            // The fourth header cell is blank and belongs to the delete buttons. Each row below
            // supplies its four cells in the same order.
            var table = new StyledTable(
                new StyledTableHeaderRow( "Name", "Url", "Type", new StyledTableHeaderCell() )
            );

            foreach ( var webhook in monitors )
            {
                // The edit link opens the edit modal by ID. The stored configuration there decides
                // the hook type, not this row's Type column.
                table.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink( webhook.Webhook_Name ) { Href = Administration.Webhooks.EditWebhookPage.BuildUrl( webhook.Webhook_Id ) },
                        GetUrl( webhook ),
                        GetDescription( webhook ),
                        new ActionButtonContainer(
                            new SmallDeleteButton() { Href = Administration.Webhooks.DeleteWebhookPage.BuildUrl( webhook.Webhook_Id ) }
                        )
                    )
                );
            }

            // The empty-state cell spans all 4 columns, the action column included.
            if ( !monitors.Any() )
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell( "There are no webhooks configured for this application." )
                        {
                            ColumnSpan = 4
                        }
                    )
                );
            }

            // Tab order and URLs match the repository monitors page, and only "Hooks" is marked
            // selected here.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, "Webhooks"),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds",  Pages.Builds.ListBuildsPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Hooks",  ApplicationWebhooksPage.BuildUrl(this.ApplicationId), true),
                        new Tab("Monitors",    ApplicationRepositoryMonitorsPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Deployments", ExecutionHistoryPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Unit Tests", BuildTestResultsPage.BuildUrl(this.ApplicationId), false)
                    ),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink( Administration.Webhooks.SelectWebhookPage.BuildUrl( this.ApplicationId ), "Create Webhook" )
                    )
                )
            );
        }

        /// <summary>
        /// Shows the DisplayName attribute of the deserialized webhook type. When the attribute is
        /// absent, the literal gets null and the cell is empty. Any deserialization error is
        /// rendered in that row instead of failing the page.
        /// </summary>
        private static object GetDescription( Data.Tables.Webhooks_Extended webhook )
        {
            try
            {
                return new LiteralHtml(
                    ( (Webhook)Persistence.DeserializeFromPersistedObjectXml( webhook.Webhook_Configuration ) )
                      .GetType()
                      .GetCustomAttribute<DisplayNameAttribute>()
                      ?.DisplayName,
                    true
                );
            }
            catch ( Exception ex )
            {
                return InfoBlock.Error( "Error: " + ex.Message );
            }
        }

        /// <summary>
        /// Builds the absolute address that receives calls for this hook. The hook's name is its
        /// last path segment.
        /// </summary>
        private static string GetUrl( Data.Tables.Webhooks_Extended webhook )
        {
            // TrimEnd drops every trailing slash, so a base URL ending in "/" or "//" still yields
            // a single slash before "api". When BaseUrl is null, base_url is null as well.
            var base_url = BuildMasterConfig.System.BaseUrl?.TrimEnd('/');
            // With a null base, the concatenation treats it as empty and returns the relative path
            // "/api/hooks/" plus the name. Names limited to letters, digits, '-' and '_' pass
            // through EscapeUriString unchanged.
            return base_url + "/api/hooks/" + Uri.EscapeUriString( webhook.Webhook_Name );
        }
    }
}
