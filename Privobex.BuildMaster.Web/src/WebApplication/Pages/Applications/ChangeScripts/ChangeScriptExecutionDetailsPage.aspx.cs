/*
 * Shows one database change script execution, chosen by ScriptExecutionId from the query string. A
 * lazily loaded execution record is shared by ApplicationId, the environment scope and
 * CreateChildControls, so the record is queried at most once per page instance.
 * CreateChildControls renders a breadcrumb, a details table with status and links to the release
 * and the database provider, and the raw execution log. BuildUrl produces links to the page.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Diagnostics;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [ApplicationCanonicalUrl("/change-scripts/execution-details")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    [SecuredTaskRequired(SecuredTask.ChangeScriptsExecutionsView)]
    internal sealed class ChangeScriptExecutionDetailsPage : ApplicationPageBase, IScopedByEnvironment
    {
        /// <summary>
        /// Loaded on first use; ApplicationId, the environment scope and the page body all share
        /// this single query.
        /// </summary>
        private Lazy<DatabaseChangeScriptExecutions_Extended> execution;

        public ChangeScriptExecutionDetailsPage()
        {
            // The query reads ScriptExecutionId, which can only be set after the constructor has
            // run, so it is deferred until first use instead of running here.
            this.execution = new Lazy<DatabaseChangeScriptExecutions_Extended>(() => StoredProcs.DatabaseChangeScripts_GetDatabaseChangeScriptExecution(this.ScriptExecutionId).Execute());
        }

        /// <summary>
        /// Not optional, unlike most other inputs: the application and environment are both derived
        /// from the record this id selects.
        /// </summary>
        [QueryStringArgument]
        public int ScriptExecutionId { get; set; }

        /// <summary>
        /// The application comes from the execution record rather than the query string, so it
        /// always matches the execution being shown.
        /// </summary>
        public override int ApplicationId => this.execution.Value.Application_Id;

        /// <summary>
        /// The environment scope likewise comes from the execution record.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId => this.execution.Value.Environment_Id;

        public static string BuildUrl(int applicationId, int scriptExecutionId)
        {
            // The applicationId only shapes the link; once the page loads, ApplicationId comes
            // from the execution record, not from this value.
            return BuildBaseUrl<ChangeScriptExecutionDetailsPage>(applicationId, Arg("ScriptExecutionId", scriptExecutionId));
        }

        protected override void CreateChildControls()
        {
            // The first read of Value runs the stored procedure if ApplicationId or the
            // environment scope have not already done so.
            var execution = this.execution.Value;
            // Any earlier call to ApplicationId would already fail on a missing execution, so this
            // message shows only if nothing read it first.
            if (execution == null)
                throw new InvalidOperationException("Change script execution not found.");

            // The last breadcrumb entry has an empty URL because it names the current execution.
            // The release link needs a second query to turn the release number into a release id.
            // When Provider_Id is null the database link is hidden; the fallback to 0 only keeps
            // BuildUrl callable. The log is HTML-encoded inside a pre block, so its line breaks
            // and spacing are kept and any markup in it shows as text.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { execution.Application_Name, ApplicationOverviewPage.BuildUrl(execution.Application_Id) },
                    { "Database Change Scripts", ChangeScriptsOverviewPage.BuildUrl(execution.Application_Id) },
                    { execution.Script_Name, ChangeScriptPage.BuildUrl(execution.Application_Id, execution.Script_Id) },
                    { WUtil.FormatUtcDateTime(execution.ExecutedOn_Date), string.Empty }
                },
                new StyledTable(
                    new StyledTableHeaderRow("Execution Details", string.Empty),
                    new StyledTableRow(
                        "Executed",
                        WUtil.FormatFriendlyUserActionTime(execution.ExecutedBy_User_Name, execution.ExecutedOn_Date)
                    ),
                    new StyledTableRow(
                        "Status",
                        new StyledTableCell(
                            new StatusImg { Status = execution.Success_Indicator ? StatusType.Success : StatusType.Failed },
                            execution.Success_Indicator ? " Success" : " Failed"
                        )
                    ),
                    new StyledTableRow(
                        "Release",
                        new SecuredLink
                        {
                            Text = execution.Release_Name,
                            Tasks = new[] { SecuredTask.ReleasesView },
                            NavigateUrl = Pages.Releases.ReleaseOverviewPage.BuildUrl(execution.Application_Id, DB.Context.Default.Releases_GetReleaseSlim(execution.Application_Id, execution.Release_Number).Release_Id)
                        }
                    ),
                    new StyledTableRow(
                        "Environment",
                        execution.Environment_Name
                    ),
                    new StyledTableRow(
                        "Database",
                        new SecuredLink
                        {
                            Text = execution.Provider_Name ?? "(unknown, provider deleted)",
                            NavigateUrl = Pages.Databases.EditDatabaseProviderPage.BuildUrl(execution.Application_Id, execution.Provider_Id ?? 0),
                            Visible = execution.Provider_Id != null,
                            Tasks = new[] { SecuredTask.DatabasesView }
                        }
                    )
                ).WidthLastCell(720),
                new StyledTable(
                    new StyledTableHeaderRow("Execution Log"),
                    new StyledTableRow(
                        new StyledTableCell(
                            new LiteralHtml("<pre>"),
                            new HtmlEncodedLiteral(execution.Log_Text),
                            new LiteralHtml("</pre>")
                        )
                    )
                )
            );
        }
    }
}
