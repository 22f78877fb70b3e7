/*
 * Renders a modal form for picking an existing application and typing a new name, then queues a
 * manual Clone Application execution and redirects to its progress page. The name box is checked
 * on the server against the application cache, and the click handler goes on only when page
 * validation passes, serializing a CloneApplicationExecution built from both controls.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [CanonicalUrl("/administration/applications/clone")]
    [ModalPage(MinimumHeight = 480, MinimumWidth = 640)]
    [PageTitle("Clone Application")]
    [SecuredTaskRequired(BuildMasterSecuredTask.RecreateApplication)]
    internal sealed class CloneApplicationPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CloneApplicationPage>();

        protected override void CreateChildControls()
        {
            var ddlApplicationId = new ApplicationPicker(false);

            // The new name is required and capped at 50 characters.
            var txtApplicationName = new ValidatingTextBox
            {
                MaxLength = 50,
                Required = true
            };
            // A name is valid only when ApplicationCache finds no application with it, so reusing
            // an existing application's name fails validation.
            txtApplicationName.ServerValidate += (s, e) =>
            {
                e.IsValid = ApplicationCache.GetApplication(e.Value) == null;
            };

            var btnSubmit = new PostBackButtonLink { InnerText = "Clone Application" };
            btnSubmit.Click += (s, e) =>
            {
                // Stops on any failed validator, including the required and duplicate-name checks,
                // so no execution is queued.
                if (!this.IsValid)
                    return;

#pragma warning disable
                // The picker's selected value is parsed as the numeric id of the application to
                // copy.
                var config = new CloneApplicationExecution
                {
                    ApplicationId = int.Parse(ddlApplicationId.SelectedValue),
                    NewApplicationName = txtApplicationName.Text
                };

                // The config is stored as persisted-object XML under the name Clone Application;
                // the Value of the returned id builds the progress page URL.
                var execId = DB.Executions_CreateManualExecution("Clone Application", Persistence.SerializeToPersistedObjectXml(config));
#pragma warning restore
                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(execId.Value));
            };

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Info,
                    new P(
                        "Cloning will essentially create a backup of the target application, then restoring it without history. See the ",
                        PrivobexDocsLink.BackingUpRestoringApplications("Backing Up & Restoring Applications Documentation"),
                        " to learn more about how this process works. If you do this often, you should create ",
                        PrivobexDocsLink.ApplicationTemplates("application templates"), " instead."
                    )
                ),
                new SlimFormField("Application to clone:", ddlApplicationId)
                {
                    HelpText = "The application, deployment plans, and related configuration data will be copied to the new application."
                },
                new SlimFormField("New application name:", txtApplicationName),
                new ActionButtonContainer(btnSubmit, new CloseModalButtonLink())
            );
        }
    }
}
