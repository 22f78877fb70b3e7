/*
 * Starts a background migration of legacy configuration variables from a modal. Clicking the
 * button builds a migration execution object from the checkbox and stores it serialized as a
 * manual execution. It then asks the execution dispatcher to run and redirects the modal to the
 * progress page for that execution id.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [ModalPage]
    [PageTitle("Migrate Legacy Variables")]
    [CanonicalUrl("/administration/variables/migrate")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminManageVariables)]
    internal sealed class MigrateVariablesPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<MigrateVariablesPage>();
        }

        protected override void CreateChildControls()
        {
            // Read only inside the button handler, so the value used is the one posted back with
            // the click.
            var chkDelete = new SimpleCheckBox { Text = "Delete legacy variables once they are migrated" };
            var btn = new PostBackButtonLink(
                "Migrate Variables",
                () =>
                {
                    var mx = new MigrateVariablesExecution
                    {
                        DeleteLegacyVariables = chkDelete.Checked
                    };
                    // The execution must be stored first because its returned id is needed for the
                    // progress URL; .Value takes that id from the call's result.
                    var executionId = DB.Executions_CreateManualExecution(
                        "Migrate Variables",
                        Persistence.SerializeToPersistedObjectXml(mx)
                    ).Value;

                    // Runs the dispatcher only after the execution row has been stored.
                    ServiceUtil.RunExecuter("Execution Dispatcher");

                    // Rather than just closing, the modal sends the user to the progress page for
                    // the new execution.
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                }
            );

            this.MainContent.Add(
                InfoBox.Info(new P("Migrating legacy variables will copy legacy configuration variables to the new format and optionally delete them once they are copied. This operation can be performed as often as needed.")),
                new SlimFormField("Options:", chkDelete),
                new ActionButtonContainer(
                    btn,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
