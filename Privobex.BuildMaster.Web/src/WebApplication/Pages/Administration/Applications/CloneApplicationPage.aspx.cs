/*
 * Modal admin form that clones an application by queuing a manual execution rather than copying
 * anything in the request. The user picks a source application and types a new name, and a server
 * validator rejects any name already in use. Once the page is valid, the OK handler serializes a
 * CloneApplicationExecution holding the source id and new name and stores it as a manual
 * execution. It then closes the modal toward that execution's progress page.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications
{
    [CanonicalUrl("/administration/applications/clone")]
    [ModalPage(MinimumHeight = 480, MinimumWidth = 640)]
    [Privobex.Documentation.Tag("configuration")]
    [Privobex.Documentation.Tag("applications")]
    [PageTitle("Clone Application")]
    [SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.AccessAdminPages)]
    internal sealed class CloneApplicationPage : BuildMasterPage
    {
        /// <summary>
        /// Builds the page URL with no query arguments, because both inputs come from the form.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<CloneApplicationPage>();
        }

        protected override void CreateChildControls()
        {
            var ddlApplicationId = new ApplicationPicker();

            var txtApplicationName = new ValidatingTextBox
            {
                MaxLength = 50,
                Required = true,
            };
            // Rejects the name when any application already has it, deleted ones included,
            // compared ignoring case, so "Web" collides with an existing "web".
            txtApplicationName.ServerValidate += (s, e) =>
            {
                e.IsValid = !DB.Applications_GetApplications(null, showDeleted: true)
                    .Where(app => app.Application_Name.Equals(e.Value, StringComparison.OrdinalIgnoreCase))
                    .Any();
            };

            var btnOk = new PostBackButtonLink
            {
                InnerText = "Clone Application"
            };

            btnOk.Click += (s, e) =>
            {
                // IsValid reflects the validators run on postback, including the required check
                // and the name check above; if it is false, the handler returns without creating
                // an execution.
                if (!this.IsValid)
                    return;

                // The picker's selected value is parsed as the source application's integer id.
                var execution = new CloneApplicationExecution
                {
                    ApplicationId = int.Parse(ddlApplicationId.SelectedValue),
                    NewApplicationName = txtApplicationName.Text
                };

                // The execution object is serialized to persisted XML and stored under the name
                // "Clone Application"; this request only records it and does no copying itself.
                int executionId = DB.Executions_CreateManualExecution(
                    "Clone Application",
                    Persistence.SerializeToPersistedObjectXml(execution)
                ).Value;

                // The progress-page URL for the new execution id is passed to CloseModalWindow.
                this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
            };

            this.MainContent.Add(
                new InfoBox(
                    new P("Duplicating an application will create a copy of deployables, plans, pipelines, configuration files, variables, and other aspects of the source application."),
                    new P(" Note that this will ", new B("not copy database connections"), "; any deployment actions which utilize a database connection will be disabled.")
                ),
                new SlimFormField("Application to clone:", ddlApplicationId)
                {
                    HelpText = "The application, deployment plans, and related configuration data will be copied to the new application."
                },
                new SlimFormField("New application name:", txtApplicationName),
                new ActionButtonContainer(
                    btnOk,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
