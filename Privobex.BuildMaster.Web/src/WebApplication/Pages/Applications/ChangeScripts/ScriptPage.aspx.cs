/*
 * Shows one database change script of an application and handles its deletion. CreateChildControls
 * loads the script by application and script id and stops if none is found. It then builds three
 * tables: details, recorded executions and the script text. Edit, execute and delete controls are
 * added only when the current user may perform the matching task for the script's application. The
 * delete button links to a delegate URL that carries the script id; DeleteChangeScript reads it
 * back, checks privileges again, deletes the script and redirects to the change scripts overview.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Html;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Databases;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [Tag("change-scripts")]
    [Tag("databases")]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/change-scripts/script")]
    [SecuredTaskRequired(SecuredTask.DatabasesManage)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    internal sealed class ScriptPage : ApplicationPageBase
    {
        /// <summary>
        /// Bound from the query string argument of the same name, which BuildUrl writes;
        /// CreateChildControls uses it to load the script.
        /// </summary>
        [QueryStringArgument]
        public int ScriptId { get; set; }

        /// <summary>
        /// Builds this page's address for an application and adds ScriptId as an argument, so the
        /// property above is filled when the page is requested.
        /// </summary>
        public static string BuildUrl(int applicationId, int scriptId)
        {
            return BuildBaseUrl<ScriptPage>(applicationId, Arg("ScriptId", scriptId));
        }

        protected override void CreateChildControls()
        {
            // The lookup takes both ApplicationId and ScriptId; a null result stops the page with
            // an ArgumentException before any control is built.
            var scriptInfo = StoredProcs.DatabaseChangeScripts_GetChangeScript(ApplicationId, ScriptId).Execute();
            if (scriptInfo == null)
                throw new ArgumentException("Invalid change script ID.");

            this.Title = string.Format("{0} Database Change Script - {1}", scriptInfo.Application_Name, scriptInfo.Script_Name);

            var detailsTable = new StyledTable();
            // The header spans two columns to cover the label cell and the value cell of each row
            // below it.
            detailsTable.AddHeaderRow().AddHeaderCell("Change Script Details").LastCell.ColumnSpan = 2;
            detailsTable.AddRow().AddCell("Release").AddCell(scriptInfo.Release_Name);
            detailsTable.AddRow().AddCell("Deployable").AddCell(scriptInfo.Deployable_Name);
            // Only "Y" counts as active; any other value, null included, shows Inactive.
            detailsTable.AddRow().AddCell("Status").AddCell(scriptInfo.Active_Indicator == "Y" ? "Active" : "Inactive");
            detailsTable.AddRow().AddCell("Created").AddCell(WUtil.FormatFriendlyUserActionTime(scriptInfo.CreatedBy_User_Name, scriptInfo.CreatedOn_Date, PrivobexLib.DateTimeFormat.DateAndTime));
            detailsTable.AddRow().AddCell("Modified").AddCell(WUtil.FormatFriendlyUserActionTime(scriptInfo.ModifiedBy_User_Name, scriptInfo.ModifiedOn_Date, PrivobexLib.DateTimeFormat.DateAndTime));

            // The edit button is offered only to users with DatabasesUpdate on the script's own
            // application.
            if (WebUserContext.CanPerformTask(SecuredTask.DatabasesUpdate, null, scriptInfo.Application_Id))
            {
                detailsTable.AddRow().AddCell(
                    new OpenModalButtonLink()
                    {
                        InnerText = "Edit Details",
                        Href = EditChangeScriptPage.BuildUrl(scriptInfo.Application_Id, scriptInfo.Script_Id),
                        RefreshOnClose = true,
                        ModalWidth = 730,
                        ModalHeight = 520
                    }
                );
                detailsTable.PadLastCell();
                // The button row has a single cell, so spanning it over both columns keeps it
                // aligned with the label and value rows.
                detailsTable.LastCell.ColumnSpan = 2;
            }

            var executionsTable = new StyledTable();
            // Four columns: provider, environment, who ran the script and when, and the outcome.
            executionsTable.AddHeaderRow().AddHeaderCell("Executions").LastCell.ColumnSpan = 4;
            foreach (var execution in StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecutions(scriptInfo.Script_Id, scriptInfo.Application_Id, "Y", null, null, null, null).Execute())
            {
                executionsTable.AddRow();
                // When Provider_Id is null, the URL gets 0 and the link is hidden. The cell still
                // exists, so the later columns stay aligned.
                executionsTable.AddCell(
                    new SecuredLink
                    {
                        Text = execution.Provider_Name,
                        NavigateUrl = DatabaseDetailsPage.BuildUrl(execution.Application_Id, execution.Provider_Id ?? 0),
                        Visible = execution.Provider_Id != null,
                        Tasks = new[] { SecuredTask.DatabasesView }
                    }
                );
                executionsTable.AddCell(execution.Environment_Name);
                executionsTable.AddCell(WUtil.FormatFriendlyUserActionTime(execution.ExecutedBy_User_Name, execution.ExecutedOn_Date));
                // A Success_Indicator of "Y" shows Success; any other value shows Failed. The text
                // links to the details of that execution.
                executionsTable.AddCell(
                    new StatusImg() { Status = execution.Success_Indicator == "Y" ? StatusType.Success : StatusType.Failed },
                    new LiteralControl(" "),
                    new Privobex.Web.Controls.SimpleHtml.A { InnerText = execution.Success_Indicator == "Y" ? "Success" : "Failed", Href = ChangeScriptExecutionDetailsPage.BuildUrl(execution.Application_Id, execution.ScriptExecution_Id) }
                );
            }
            // A count of 1 means only the header row exists, so the loop added nothing; a
            // placeholder row spanning all four columns takes its place.
            if (executionsTable.Rows.Count == 1)
            {
                executionsTable.AddRow().AddCell("There are no executions recorded.")
                    .LastCell.ColumnSpan = 4;
            }

            // This is added after the placeholder, so the execute button is always the table's
            // last row, and only for users with DatabasesExecute.
            if (WebUserContext.CanPerformTask(SecuredTask.DatabasesExecute, null, scriptInfo.Application_Id))
            {
                executionsTable.AddRow().AddCell(new OpenModalButtonLink() { InnerText = "Execute Change Script", Href = ExecuteChangeScriptPage.BuildUrl(scriptInfo.Script_Id) })
                    .PadLastCell().LastCell.ColumnSpan = 4;
            }

            var textTable = new StyledTable();
            textTable.AddHeaderRow().AddHeaderCell("Script Text");
            textTable.AddRow().AddCell(
                new CodeTextBox() { Text = scriptInfo.Script_Text, ReadOnly = true, Mode = "sql", Width = Unit.Percentage(100), Height = 250 }
            );

            // The last breadcrumb entry is the current page, so it gets an empty URL. Names longer
            // than 50 characters are cut: a 60-character name shows its first 50 characters plus
            // "...".
            MainContent.Add(new Breadcrumb()
            {
                { this.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId) },
                { "Database Change Scripts", ChangeScriptsOverviewPage.BuildUrl(this.ApplicationId) },
                { scriptInfo.Script_Name.Length > 50 ? scriptInfo.Script_Name.Substring(0, 50) + "..." : scriptInfo.Script_Name, string.Empty },
            },
                detailsTable,
                executionsTable,
                textTable,
                new InfoBox()
                {
                    Visible = WebUserContext.CanPerformTask(SecuredTask.DatabasesUpdate, null, applicationId: scriptInfo.Application_Id),
                    BoxType = InfoBox.InfoBoxTypes.Note,
                    Controls = 
                    {
                        new P("If this script is no longer needed, it may be deleted."),
                        new ActionButtonContainer(
                            new ButtonLink() { InnerText = "Delete Script", Href = WUtil.CreateDelegateWithArgs(DeleteChangeScript, "scriptId", scriptInfo.Script_Id.ToString()), Attributes = { { "onclick", "return confirm('Are you sure?\\n\\nThis cannot be undone.');" } } }
                        )
                    }
                }
            );
        }

        /// <summary>
        /// Runs from the delegate URL rather than the page lifecycle, so it repeats the checks. It
        /// first requires DatabasesUpdate in general. It then requires that the script exists for
        /// the current application context and that the user may update that script's application.
        /// If any check fails, it ends with 403 before anything is deleted.
        /// </summary>
        private static void DeleteChangeScript(HttpContext ctx)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.DatabasesUpdate);
            // int.Parse throws on a missing or non-numeric scriptId, so such a request fails
            // before any lookup.
            int scriptId = int.Parse(ctx.Request.QueryString["scriptId"]);
            var scriptInfo = StoredProcs.DatabaseChangeScripts_GetChangeScript(ApplicationContext.ApplicationId, scriptId).Execute();
            if (scriptInfo == null || !WebUserContext.CanPerformTask(SecuredTask.DatabasesUpdate, null, scriptInfo.Application_Id))
                throw new HttpException(403, "Access denied.");
            StoredProcs.DatabaseChangeScripts_DeleteChangeScript(scriptId).ExecuteNonQuery();
            // After deletion this page has no script to show, so the user is sent to the overview
            // for the same application.
            ctx.Response.Redirect(ChangeScriptsOverviewPage.BuildUrl(ApplicationContext.ApplicationId));
        }
    }
}
