/*
 * Lists the current application's repository monitors in a table, with active monitors first and
 * then sorted by name. Each row links to the edit page, summarizes the monitor's branch states,
 * describes its configuration and offers refresh and delete actions. The rows come from the full
 * monitor list filtered to this application. A second fetch per monitor supplies its states.
 * Refresh calls an AJAX method that starts the monitor executor, and the link's UpdateOnClose
 * points at the table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Documentation;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Repository Monitors")]
    [ApplicationCanonicalUrl( "/repository-monitors" )]
    [SecuredTaskRequired( BuildMasterSecuredTask.ApplicationsManage )]
    internal sealed class ApplicationRepositoryMonitorsPage : ApplicationSimplePageBase
    {
        public static string BuildUrl( int applicationId )
        {
            return BuildBaseUrl<ApplicationRepositoryMonitorsPage>( applicationId );
        }

        protected override async Task CreateChildControlsAsync()
        {
            this.Title = this.ApplicationInfo.Application_Name + " Repository Monitors";

            // Fetches all monitors and filters them in memory by application. Ordering by the
            // active flag in descending order puts active monitors first; for example, an active
            // "b" sorts before an inactive "a".
            var repositoryMonitors = ( from m in await new Context( false ).RepositoryMonitors_GetRepositoryMonitorsAsync( true )
                                       where m.Application_Id == this.ApplicationId
                                       orderby (bool)m.Active_Indicator descending, m.RepositoryMonitor_Name
                                       select m ).ToList();

            var tblRepositoryMonitors = new StyledTable(
                new StyledTableHeaderRow( "Name", "States", "Description", new StyledTableHeaderCell() )
            )
            {
                // A fixed, required ID gives the refresh links a stable element to target through
                // UpdateOnClose.
                ID = "tblRepositoryMonitors",
                IsIdRequired = true
            };

            // One context is shared by the per-monitor state lookups inside the loop.
            using ( var db = new Context() )
            {
                foreach ( var monitor in repositoryMonitors )
                {
                    // States come from a separate fetch for each monitor, so N listed monitors
                    // mean N extra lookups.
                    var states = (await db.RepositoryMonitors_GetRepositoryMonitorAsync(monitor.RepositoryMonitor_Id)).RepositoryMonitorStates;
                    tblRepositoryMonitors.Rows.Add(
                        new StyledTableRow(
                            new ModalHyperLink( EditRepositoryMonitorPage.BuildUrl( monitor.RepositoryMonitor_Id ), monitor.RepositoryMonitor_Name ),
                            new BranchSummary( monitor, states, 4 ),
                            GetDescription( monitor ),
                            new ActionButtonContainer(
                                new ActionHyperLink( ActionHandlerDirective.CreateAsync<int>( RefreshMonitorAsync, monitor.RepositoryMonitor_Id ), "refresh" ) { UpdateOnClose = tblRepositoryMonitors },
                                " | ",
                                new SecuredModalHyperLink()
                                {
                                    InnerText = "delete",
                                    Href = Administration.AutomaticBuildTriggers.DeleteRepositoryMonitorPage.BuildUrl( monitor.RepositoryMonitor_Id ),
                                    Tasks = new[] { BuildMasterSecuredTask.ApplicationsManage },
                                    ApplicationId = monitor.Application_Id
                                }
                            )
                        )
                    );
                }
            }

            // With no monitors, a single message row replaces the data rows.
            if ( repositoryMonitors.Count == 0 )
            {
                tblRepositoryMonitors.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell( "There are no repository monitors configured for this application." )
                        {
                            ColumnSpan = 3
                        }
                    )
                );
            }

            // The tab strip is repeated across the application's build-related pages, with
            // "Monitors" marked as the selected tab.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, "Repository Monitors"),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds", Pages.Builds.ListBuildsPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Hooks", ApplicationWebhooksPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Monitors", ApplicationRepositoryMonitorsPage.BuildUrl(this.ApplicationId), true),
                        new Tab("Deployments", ExecutionHistoryPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Unit Tests", BuildTestResultsPage.BuildUrl(this.ApplicationId), false)
                    ),
                    tblRepositoryMonitors,
                    new ActionButtonContainer(
                        new OpenModalButtonLink( SelectRepositoryMonitorPage.BuildUrl( this.ApplicationId ), "Create Repository Monitor" )
                    )
                )
            );
        }

        /// <summary>
        /// Starts the executor for the given monitor, then holds the response for a fixed 1000 ms
        /// before it completes.
        /// </summary>
        [AjaxMethod]
        private static async Task RefreshMonitorAsync( int id )
        {
            ServiceUtil.RunRepositoryMonitorExecuter( id );
            await Task.Delay( 1000 );
        }

        /// <summary>
        /// Deserializes the stored configuration as a RepositoryMonitor and renders its description
        /// as HTML. Any exception is turned into an error block for that cell, so one unreadable
        /// monitor does not stop the rest of the table from rendering.
        /// </summary>
        private static object GetDescription( RepositoryMonitors_Extended repositoryMonitor )
        {
            try
            {
                return new LiteralHtml( ( (RepositoryMonitor)Persistence.DeserializeFromPersistedObjectXml( repositoryMonitor.RepositoryMonitor_Configuration ) ).GetDescription().ToHtml(), false );
            }
            catch ( Exception ex )
            {
                return InfoBlock.Error( "Error: " + ex.Message );
            }
        }
    }
}
