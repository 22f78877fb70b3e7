/*
 * Lists every repository monitor in an admin table, with per-row refresh and delete actions and a
 * button to create a new one. Monitors are loaded in one call and sorted with active ones first,
 * then by name. Each row then fetches its monitor again through a shared context to get the states
 * shown in the branch summary. The description comes from deserializing the stored configuration,
 * and the scope comes from the application or group name. Refresh is an AJAX handler that starts
 * the executer, waits, and then lets the table redraw.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors
{
    [CanonicalUrl("/administration/repository-monitors")]
    [PageTitle("Repository Monitors")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.RepositoryMonitor_Manage)]
    internal sealed class RepositoryMonitorsOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the URL.
        /// </summary>
        /// <returns>URL.</returns>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<RepositoryMonitorsOverviewPage>();

        /// <summary>
        /// Creates child controls.
        /// </summary>
        protected override async Task CreateChildControlsAsync()
        {
            // The count of this list also decides, after the loop, whether the empty-table message
            // row is added.
            var repositoryMonitors = await new DB.Context(false).RepositoryMonitors_GetRepositoryMonitorsAsync(true);

            // The last header cell is blank because that column holds each row's refresh and
            // delete links.
            var tblRepositoryMonitors = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "States",
                    "Description",
                    "Scope",
                    new StyledTableHeaderCell()
                )
            );

            using (var db = new DB.Context())
            {
                // Descending on the indicator puts true before false, so active monitors come
                // first, each group then ordered alphabetically by name.
                foreach (var m in repositoryMonitors.OrderByDescending(m => (bool)m.Active_Indicator).ThenBy(m => m.RepositoryMonitor_Name).ToList())
                {
                    // This is one extra query per monitor, all on the single context opened above;
                    // its RepositoryMonitorStates feed the branch summary along with the argument
                    // 4.
                    var monitorState = await db.RepositoryMonitors_GetRepositoryMonitorAsync(m.RepositoryMonitor_Id);

                    // The refresh link names this table in UpdateOnClose, so the table re-renders
                    // once the action finishes. The delete link carries Application_Manage for the
                    // monitor's application, which may be null.
                    tblRepositoryMonitors.Rows.Add(
                        new StyledTableRow(
                            new ModalHyperLink(EditRepositoryMonitorPage.BuildUrl(m.RepositoryMonitor_Id), m.RepositoryMonitor_Name),
                            new BranchSummary(m, monitorState.RepositoryMonitorStates, 4),
                            GetDescription(m),
                            GetScope(m),
                            new ActionButtonContainer(
                                new ActionHyperLink(ActionHandlerDirective.CreateAsync<int>(RefreshMonitorAsync, m.RepositoryMonitor_Id), "refresh")
                                {
                                    UpdateOnClose = tblRepositoryMonitors
                                },
                                " | ",
                                new SecuredModalHyperLink
                                {
                                    InnerText = "delete",
                                    Href = DeleteRepositoryMonitorPage.BuildUrl(m.RepositoryMonitor_Id),
                                    Tasks = new[] { Privobex.Security.BuildMasterSecuredTask.Application_Manage },
                                    ApplicationId = m.Application_Id
                                }
                            )
                        )
                    );
                }
            }

            // When the list is empty the loop adds no rows, so a single message row spanning four
            // columns takes their place.
            if (repositoryMonitors.Count == 0)
            {
                tblRepositoryMonitors.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no repository monitors configured.")
                        {
                            ColumnSpan = 4
                        }
                    )
                );
            }

            // The Monitors tab is marked as current beside the Hooks tab. The create button opens
            // the picker with no application id, so that page checks RepositoryMonitor_Manage.
            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, "Repository Monitors" },
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Hooks", Webhooks.WebhooksOverviewPage.BuildUrl(), false),
                        new Tab("Monitors", BuildUrl(), true)
                    ),
                    tblRepositoryMonitors,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectRepositoryMonitorPage.BuildUrl(), "Create Repository Monitor")
                    )
                )
            );
        }

        private static object GetDescription(Data.Tables.RepositoryMonitors_Extended repositoryMonitor)
        {
            try
            {
                // The stored XML is turned back into the extension's RepositoryMonitor so it can
                // describe itself. A failed deserialization or cast, or an exception from
                // GetDescription, falls to the catch.
                var monitor = (RepositoryMonitor)Persistence.DeserializeFromPersistedObjectXml(repositoryMonitor.RepositoryMonitor_Configuration);
                return new LiteralHtml(monitor.GetDescription().ToHtml(), false);
            }
            catch (Exception ex)
            {
                // The error becomes an inline block in this cell instead of failing the page, so
                // one bad configuration affects only its own row.
                return InfoBlock.Error("Error: " + ex.Message);
            }
        }

        private static object GetScope(Data.Tables.RepositoryMonitors_Extended repositoryMonitor)
        {
            // A monitor scoped to an application links to that application's overview, with
            // Application_View there as the link's required task.
            if (repositoryMonitor.Application_Id != null)
            {
                return new SecuredLink
                {
                    Href = ApplicationOverviewPage.BuildUrl(repositoryMonitor.Application_Id.Value, false),
                    Text = repositoryMonitor.Application_Name,
                    Tasks = new[] { Privobex.Security.BuildMasterSecuredTask.Application_View },
                    ApplicationId = repositoryMonitor.Application_Id.Value
                };
            }

            // Without an application, the scope shows the group name, falling back to the text
            // "all applications" when no group name is given.
            return AH.CoalesceString(repositoryMonitor.ApplicationGroup_Name, "all applications");
        }

        [Privobex.Web.Handlers.AjaxMethod]
        private static async Task RefreshMonitorAsync(int id)
        {
            // This starts the executer for the given monitor id. The response then returns only
            // after a one-second pause, after which the refresh link redraws the table.
            ServiceUtil.RunRepositoryMonitorExecuter(id);
            await Task.Delay(1000);
        }
    }
}
