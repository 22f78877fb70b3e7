/*
 * Shows a modal form that runs one database change script against a database connection the user
 * picks. The script is loaded lazily from ScriptId. Both the security check, which needs its
 * application, and control creation use that one copy. Only connections the user may deploy to are
 * offered. On Execute the page creates an execution record and closes the modal, pointing to the
 * execution progress page. The script text is shown only to users who may view the application.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [SecuredTaskRequired(BuildMasterSecuredTask.DeployApplication)]
    [CanonicalUrl("/change-scripts/execute")]
    [ModalPage(MinimumWidth = 600, MinimumHeight = 550)]
    internal sealed class ExecuteChangeScriptPage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// The lazy wrapper lets the ISecuredByApplication member and CreateChildControls share one
        /// database lookup within a request.
        /// </summary>
        private Lazy<Data.Tables.DatabaseChangeScripts_Extended> script;
        
        public ExecuteChangeScriptPage()
        {
            this.script = new Lazy<Data.Tables.DatabaseChangeScripts_Extended>(() => DB.DatabaseChangeScripts_GetChangeScript(this.ScriptId));
        }

        [QueryStringArgument]
        public int ScriptId
        {
            get;
            set;
        }

        int? ISecuredByApplication.ApplicationId
        {
            // When no script has this id, this is null and no application is reported to the
            // security check.
            get { return this.script.Value?.Application_Id; }
        }

        public static string BuildUrl(int scriptId)
        {
            return HttpArgumentProvider.BuildUrl<ExecuteChangeScriptPage>(Arg(nameof(ScriptId), scriptId));
        }

        protected override void CreateChildControls()
        {
            var script = this.script.Value;
            // Reached when the id in the query string names no script. With nothing to execute,
            // the page fails instead of showing an empty form.
            if (script == null)
                throw new InvalidOperationException("Change script not found.");

            this.Title = "Execute " + script.Script_Name + " Change Script";

            // Each connection is kept only if the user may deploy to that connection's own
            // application and environment, so the list can be shorter than the application's full
            // set of connections.
            var envsWhereUserCanDeploy = DB.DatabaseConnections_GetConnections(script.Application_Id, null)
                .Where(c => Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployApplication, null, c.Application_Id, c.Environment_Id))
                .OrderBy(c => c.Application_Name);

            var ddlDatabase = new Privobex.Web.Controls.SelectList(
                envsWhereUserCanDeploy.Select(c => new Privobex.Web.Controls.SelectListItem(c.DatabaseConnection_Name, c.DatabaseConnection_Id.ToString()))
            );

            // An empty list means either the application has no connections or none passed the
            // deploy check. The message covers both cases, and the form is not built.
            if (ddlDatabase.Items.Count == 0)
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        "The " + script.Application_Name + " application has no database connections, or you do not have permission to deploy change scripts to any of the associated environments."
                    )
                );
                return;
            }

            // A placeholder with an empty value is added only when there is more than one
            // connection. With a single connection, that connection is the only entry.
            if (ddlDatabase.Items.Count > 1)
                ddlDatabase.Items.Insert(0, new Privobex.Web.Controls.SelectListItem("(select...)", string.Empty, true));

            var canView = Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewApplication, null, script.Application_Id);

            var dbRequiredBox = new InfoBox(InfoBoxType.Error, "Database connection is required.") { Visible = false };

            var btnExecute = new PostBackButtonLink(
                "Execute Change Script",
                () =>
                {
                    // Catches the placeholder's empty value. The hidden error box is shown and no
                    // execution is created.
                    if (string.IsNullOrWhiteSpace(ddlDatabase.SelectedValue))
                    {
                        dbRequiredBox.Visible = true;
                        return;
                    }

                    // The selected value is a DatabaseConnection_Id turned to text with ToString,
                    // so int.Parse turns it back. The script id is passed as a string, and the
                    // nullable result is read with Value.
                    int executionId = DB.DatabaseChangeScripts_CreateExecution(int.Parse(ddlDatabase.SelectedValue), this.ScriptId.ToString(), null).Value;

                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                }
            );

            // The inactive warning does not block execution. The script text and the no-permission
            // notice switch visibility on canView, so exactly one of them shows.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, "This change script is inactive.") { Visible = !script.Active_Indicator },
                new SlimFormField("Database:", ddlDatabase, dbRequiredBox),
                new SlimFormField("Script:", script.Script_Name),
                new SlimFormField("Release:", script.Release_Name),
                new SlimFormField("Deployable:", script.Deployable_Name),
                new TitledContainer("Script Text",
                    new Div(new SimpleCodeEditor { Text = script.Script_Text, ReadOnly = true, Mode = "sqlserver", Width = System.Web.UI.WebControls.Unit.Percentage(100), Height = 200 }) { Visible = canView },
                    new InfoBox(InfoBoxType.Warning, "You do not have permission to view this change script.") { Visible = !canView }
                ),
                new ActionButtonContainer(
                    btnExecute,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
