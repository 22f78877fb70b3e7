/*
 * Lists the database connections visible for the current application as a table, or shows an
 * explanatory info box when there are none. Each row decides for itself whether the user may edit
 * or delete that connection. Editing, deleting and adding all open modal pages whose closing
 * refreshes the same table control.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Linq;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Serialization;
using A = Privobex.Web.Controls.SimpleHtml.A;
using P = Privobex.Web.Controls.SimpleHtml.P;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Databases
{
    /// <summary>
    /// Listing needs only the list-providers task. Managing rights are checked separately for each
    /// row and for the add button.
    /// </summary>
    [CanonicalUrl("/databases")]
    [PageTitle("Database Connections")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ListDatabaseProviders)]
    internal sealed class DatabasesOverviewPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Converted to a nullable int before it is passed to the data and permission calls.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Only this page's BuildUrl writes this optional query flag; the overview's rendering
        /// logic does not read it.
        /// </summary>
        [QueryStringArgument(isOptional: true)]
        public bool Global { get; set; }

        /// <summary>
        /// Both parameters have defaults, so the page can be linked with no application and with
        /// the flag off.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, bool global = false)
        {
            return BuildUrlBase<DatabasesOverviewPage>(applicationId, Arg(nameof(Global), global));
        }

        protected override void CreateChildControls()
        {
            // This conversion relies on an implicit operator from ApplicationId to int?. The same
            // value scopes both the connection query and the permission checks.
            int? applicationId = this.ApplicationId;

            var connections = DB.DatabaseConnections_GetConnections(applicationId, null);

            // The info box and the table use opposite Visible conditions on the same list, so
            // exactly one of them is rendered.
            var infoBox = new InfoBox(
                InfoBoxType.Information,
                "No Database connections exist. Database connections are essentially named database connection strings for a specific type of database. See our ",
                new A("https://docs.vendor-docs.example/docs/buildmaster/deployments/targets/databases?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", "documentation") { Target = "_blank" },
                " for more information."
            ) { Visible = !connections.Any() };

            var table = new StyledTable(new StyledTableHeaderRow("Connection Name", "Description", "Environment", "Environment Restriction", ""))
            {
                Visible = connections.Any()
            };

            foreach (var connection in connections)
            {
                // Both tasks must pass for the row to be editable. Manage is checked for the
                // application as a whole, while delete is checked for the row's own environment. A
                // user who may manage connections but not delete in, say, the production
                // environment therefore sees a plain name and no delete link on that row.
                var canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageDatabaseProviders, null, applicationId, null)
                    && WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeleteDatabaseProvider, null, applicationId, connection.Environment_Id);

                // The edit link and the plain span are both added to the cell, with opposite
                // visibility, so only one appears.
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new ModalHyperLink(
                                EditDatabaseProviderPage.BuildUrl(this.ApplicationId, connection.DatabaseConnection_Id),
                                connection.DatabaseConnection_Name
                            )
                            {
                                Visible = canManage,
                                UpdateOnClose = table
                            },
                            new Span(connection.DatabaseConnection_Name) { Visible = !canManage }
                        ),
                        (object)connection.DatabaseConnection_Description ?? new I("(none)"),
                        connection.Environment_Name,
                        new InfoBlock((bool)connection.RestrictEnvironment_Indicator ? "Restricted" : "Unrestricted")
                        {
                            Solid = false,
                            BlockType = (bool)connection.RestrictEnvironment_Indicator ? InfoBlockType.Warning : InfoBlockType.Information,
                            Attributes =
                            {
                                { "title", (bool)connection.RestrictEnvironment_Indicator ? "When a change script is executed in a plan, the " + connection.Environment_Name + " environment must be in context." : "Change scripts uses this connection can be executed in any environment within a plan." }
                            }
                        },
                        new ActionButtonContainer(
                            new ModalHyperLink(
                                DeleteDatabaseProviderPage.BuildUrl(connection.DatabaseConnection_Id),
                                "delete"
                            )
                            {
                                Visible = canManage,
                                UpdateOnClose = table
                            }
                        )
                    )
                );
            }

            // ColumnSpan 5 matches the five header cells, including the blank action column.
            if (connections.Count == 0)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("No databases are registered.")
                        {
                            ColumnSpan = 5
                        }
                    )
                );
            }

            // The link has no connection id, so the edit page opens in create mode. Closing the
            // modal refreshes the table.
            var addLinkButton = new OpenModalButtonLink
            {
                InnerText ="Add Database Connection",
                Href = EditDatabaseProviderPage.BuildUrl(this.ApplicationId),
                ModalWidth = 800,
                ModalHeight = 600,
                UpdateOnClose = table
            };

            // The add button is shown only if the user may manage providers for the application.
            // No environment is supplied, so this check is not tied to any one environment.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId.Id, this.Title),
                new ContentContainer(
                    infoBox,
                    table,
                    new ActionButtonContainer(addLinkButton)
                    {
                        Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageDatabaseProviders, null, this.ApplicationId)
                    }
                )
            );
        }
    }
}
