/*
 * Lists an application's database connections as a settings tab, with links to edit or delete each
 * one and a button that opens the create dialog. The page loads the connections once, then builds
 * either a warning box (when there are none) or a table with one row per connection. What each
 * user can act on is decided per row: the edit link and delete button require both application
 * settings and environment settings rights for that connection's environment. All modal links and
 * the add button name the table as their UpdateOnClose target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.DatabaseConnections;
using Privobex.BuildMaster.Web.Controls;
using static Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationSettingsTabs;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.ComponentModel;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases
{
    [Tag("databases")]
    [ApplicationCanonicalUrl("/databases")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.DatabaseConnections)]
    [PageTitle("Database Connections")]
    internal sealed class DatabasesOverviewPage : ApplicationSettingsPageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<DatabasesOverviewPage>(applicationId);
        }

        /// <summary>
        /// Marks the database connections tab as selected in the application settings tab strip.
        /// </summary>
        protected override SelectedTab Tab
        {
            get { return SelectedTab.DatabaseConnections; }
        }

        protected override void CreateContentControls(ControlCollection container)
        {
            IList<DatabaseConnections_Extended> databaseConnections = DB.DatabaseConnections_GetConnections(base.ApplicationId, null);

            // The warning box and the table have opposite Visible conditions, so exactly one of
            // them appears depending on whether any connections were loaded.
            var infoBox = new InfoBox(Privobex.Web.Controls.InfoBoxType.Warning, "No Database connections exist. Database connections are essentially named database connection strings for a specific type of database. See our ",
                    new A("https://docs.vendor.example/docs/buildmaster/deployments/targets/databases?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6", "documentation"){Target="_blank"},
                    " for more information.")
            { Visible = !databaseConnections.Any() };

            var databaseTable = new StyledTable(new StyledTableHeaderRow("Connection Name", "Description", "Environment", "Environment Restriction", ""))
            {
                Visible = databaseConnections.Any()                
            };
            foreach (var c in databaseConnections)
            {
                // A user who has application settings rights but lacks environment settings rights
                // for this connection's environment gets a plain name and no delete link for this
                // row only.
                var panelVisible = WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings, applicationId: ApplicationId)
                    &&  WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.EnvironmentSettings, applicationId: ApplicationId, environmentId: c.Environment_Id);

                // Restricted connections get a warning-style block and unrestricted ones an
                // information-style block; the tooltip explains which environment must be in
                // context.
                var restrictionBlock = new InfoBlock((c.RestrictEnvironment_Indicator) ? "Restricted" : "Unrestricted") { Solid = false, BlockType = (c.RestrictEnvironment_Indicator) ? InfoBlockType.Warning : InfoBlockType.Information };
                restrictionBlock.Attributes.Add("title", c.RestrictEnvironment_Indicator ? "When a change script is executed in a plan, the " + c.Environment_Name + " environment must be in context." : "Change scripts uses this connection can be executed in any environment within a plan.");

                // Cells are, in header order: name (link or plain text), description, environment,
                // restriction and actions.
                databaseTable.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new ModalHyperLink(EditDatabaseProviderPage.BuildUrl(base.ApplicationId, c.DatabaseConnection_Id), c.DatabaseConnection_Name)
                            {
                                Visible = panelVisible,
                                UpdateOnClose = databaseTable
                            },
                            new Span(c.DatabaseConnection_Name){Visible = !panelVisible}
                        ),
                        c.DatabaseConnection_Description  ?? (object)new I("(none)"),
                        c.Environment_Name,
                        restrictionBlock,
                        new ActionButtonContainer(new ModalHyperLink(DeleteDatabaseProviderPage.BuildUrl(c.DatabaseConnection_Id), "delete") 
                        {
                            Visible = panelVisible,
                            UpdateOnClose = databaseTable
                        })
                ));
            }

            if (databaseConnections.Count == 0)
                databaseTable.Rows.Add(new StyledTableRow(new StyledTableCell("No databases are registered.") { ColumnSpan = 5 }));

            // Opens the create page in an 800 by 600 modal.
            var addButton = new OpenModalButtonLink
            {
                InnerText = "Add Database Connection",
                Href = CreateNewDatabaseProviderPage.BuildUrl(this.ApplicationId),
                ModalWidth = 800,
                ModalHeight = 600,
                UpdateOnClose = databaseTable
            };

            // The add button follows only the application settings right, while viewing the page
            // itself requires the database connections right.
            container.Add(infoBox, databaseTable, new ActionButtonContainer(addButton){
                Visible = WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ApplicationSettings, applicationId: ApplicationId),
            });
        }
    }
}
