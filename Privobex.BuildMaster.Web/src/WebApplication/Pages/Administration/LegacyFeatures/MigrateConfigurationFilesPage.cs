/*
 * Shows a modal confirmation whose button posts back, stores a configuration-file migration as a
 * manual execution, wakes the execution dispatcher and closes the modal so the parent window goes
 * to that execution's progress page. Nothing is queued until the button is posted back.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.LegacyFeatures
{
    /// <summary>
    /// Modal confirmation that queues a run rewriting %-style variables to $-style in configuration
    /// files.
    /// </summary>
    [ModalPage]
    [CanonicalUrl("/administration/legacy/migrate-configuration")]
    [PageTitle("Migrate Legacy Configuration Files")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class MigrateConfigurationFilesPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The legacy features dashboard passes this URL as the migrate link on its Variable Syntax
        /// row, which opens the page as a modal.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<MigrateConfigurationFilesPage>();

        protected override void CreateChildControls()
        {
            // The action runs only on postback from this button, so just opening the modal queues
            // nothing.
            var emailAllButton = new PostBackButtonLink(
                "Migrate Configuration Files",
                new Action(() =>
                {
                    // Queued as a manual execution and the dispatcher is woken; the modal closes
                    // and the parent is sent to the progress page for the new id.
                    var executer = new MigrateLegacyConfigurationFilesExecution();
                    // Value is read unchecked, so an insert that returns no id throws before the
                    // dispatcher is woken or the modal closes.
                    int id = DB.Executions_CreateManualExecution(
                        ExecutionType_Name: "Migrate Configuration Files",
                        Execution_Configuration: executer.SerializeToPersistedObjectXml()
                    ).Value;

                    // The dispatcher is called only after the insert, so the new execution row
                    // already exists when it is woken.
                    ServiceUtil.RunExecuter("Execution Dispatcher");
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(id));
                })
            );

            // The close button lets the user leave the modal without queuing a migration.
            this.MainContent.Add(
                InfoBox.Info(
                    new P("Migrating configuration files will create a new version of any configuration file instance that contains the % syntax and replace it with the $ syntax.")
                ),
                new ActionButtonContainer(emailAllButton, new CloseModalButtonLink())
            );
        }
    }
}
