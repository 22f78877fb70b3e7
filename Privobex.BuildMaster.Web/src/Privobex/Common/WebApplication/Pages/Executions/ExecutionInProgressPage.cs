/*
 * Serves the page that follows a running execution: it checks access, renders the breadcrumb and
 * the service warning, and starts the client script with URLs for polling, re-running, cancelling
 * and redirecting. Three lazy loaders fetch the build, change-script or manual record that matches
 * the execution mode, so privilege checks and the breadcrumb share one query per request. The
 * browser polls GetProgress with a log token; each reply holds new log entries and the next token
 * to send. CancelExecution is reached through the cancel URL and finds the execution's kind by
 * trying each table in turn.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.ManualExecutions;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Windows.ServiceApplication.Issues;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Executions
{
    [CanonicalUrl("/executions/execution-in-progress")]
    [SecuredTaskRequired(SecuredTask.ExecutionsViewDetails)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class ExecutionInProgressPage : ExecutionInProgressPageBase, IScopedByApplication, IScopedByEnvironment, IPrivilegesValidator
    {
        /// <summary>
        /// Each loader queries only when the execution mode matches its kind and gives null
        /// otherwise, so at most one of the three is non-null.
        /// </summary>
        private Lazy<BuildExecutions_Extended> getBuildExecution;
        private Lazy<DatabaseChangeScriptExecutions_Extended> getChangeScriptExecution;
        private Lazy<ManualExecutions_Extended> getManualExecution;

        public ExecutionInProgressPage()
        {
            this.getBuildExecution = new Lazy<BuildExecutions_Extended>(() => this.ExecutionInfo?.ModeCode == ExecutionMode.Build ? DB.Builds_GetExecution(this.ExecutionId) : null);
            this.getChangeScriptExecution = new Lazy<DatabaseChangeScriptExecutions_Extended>(() => this.ExecutionInfo?.ModeCode == ExecutionMode.DatabaseChangeScript ? DB.DatabaseChangeScripts_GetExecution(this.ExecutionId) : null);
            this.getManualExecution = new Lazy<ManualExecutions_Extended>(() => this.ExecutionInfo?.ModeCode == ExecutionMode.Manual ? DB.Executions_GetManualExecution(this.ExecutionId) : null);
        }

        public int? ApplicationId => this.ExecutionInfo.ApplicationId;
        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => null;
        public int? EnvironmentId => this.ExecutionInfo.EnvironmentId;

        public override ICombinedExecutionPageInfo GetExecutionInfo() => BuildMasterExecutionInfo.Create(DB.Executions_GetExecution(this.ExecutionId));

        /// <summary>
        /// If the execution does not exist, checks are skipped here and CreateChildControls answers
        /// with 404. The order of checks is build, then change script, then manual. A clone run
        /// needs the clone privilege, and an issue-source run needs the environment import
        /// privilege on its application. Every other case, including other manual runs, needs only
        /// ExecutionsView.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.ExecutionInfo == null)
                return;

            var buildExecution = this.getBuildExecution.Value;
            if (buildExecution != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ExecutionsViewDetails, null, buildExecution.Application_Id, buildExecution.Environment_Id);
                return;
            }
            var dbExecution = this.getChangeScriptExecution.Value;
            if (dbExecution != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ChangeScript_View, null, dbExecution.Application_Id, dbExecution.Environment_Id);
                return;
            }
            var manualExecution = this.getManualExecution.Value;
            if (manualExecution != null)
            {
                // The manual record stores its configuration as persisted XML; it is deserialized
                // only to test its concrete type.
                var data = (ManualExecution)Persistence.DeserializeFromPersistedObjectXml(manualExecution.Execution_Configuration);
                if (data is CloneApplicationExecution)
                {
                    WebUserContext.ValidatePrivileges(SecuredTask.ApplicationsClone);
                    return;
                }
                else if (data is IssueSourceExecution issueExecution)
                {
                    WebUserContext.ValidatePrivileges(SecuredTask.ApplicationEnvironments_Import, null, issueExecution.ApplicationId);
                    return;
                }
            }

            WebUserContext.ValidatePrivileges(SecuredTask.ExecutionsView);
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            this.IncludeClientResources(
                WebResources.Uninclused.jquery_cookie,
                PrivobexLibWebCR.jqui_core,
                PrivobexLibWebCR.AH
            );
        }
        /// <summary>
        /// The banner follows the same precedence as the privilege checks. A build shows its
        /// creation date, a change script shows "Execution #" with its ID, and a manual run gets a
        /// plain breadcrumb banner. If none of the three exists, no banner is added.
        /// </summary>
        public override void AddBreadcrumb()
        {
            var buildExecution = this.getBuildExecution.Value;
            var dbExecution = this.getChangeScriptExecution.Value;
            var manualExecution = this.getManualExecution.Value;

            if (buildExecution != null)
            {
                var bannerData = new ApplicationNavigationBanner(buildExecution.Application_Id, WUtil.FormatUtcDateTime(buildExecution.CreatedOn_Date, DateTimeFormat.Date), buildExecution);
                this.MainContent.Add(bannerData);
            }
            else if (dbExecution != null)
            {
                this.MainContent.Add(new ApplicationNavigationBanner(dbExecution.Application_Id, "Execution #" + dbExecution.Execution_Id, dbExecution));
            }
            else if (manualExecution != null)
            {
                this.MainContent.Add(new BreadcrumbBanner(manualExecution));
            }
        }
        public override KnockoutContainerInput GetKnockoutContainerInput()
        {
            string redirectUrl;
            // A build with no RedirectUrl is sent to its build overview. Any other mode keeps an
            // empty or null value as it is, keeps a local path such as "/apps/1", and drops an
            // absolute URL to null.
            if (this.ExecutionInfo.ModeCode == ExecutionMode.Build && string.IsNullOrEmpty(this.RedirectUrl))
                redirectUrl = BuildOverviewPage.BuildUrl(this.ExecutionInfo.ApplicationId.Value, this.ExecutionInfo.ReleaseNumber, this.ExecutionInfo.BuildNumber);
            else if (string.IsNullOrEmpty(this.RedirectUrl) || IsLocalUrl(this.RedirectUrl))
                redirectUrl = this.RedirectUrl;
            else
                redirectUrl = null;

            // Unavailable actions get an empty string rather than a URL. Re-running from the last
            // failed step is offered only for legacy executions that can be re-run.
            return new KnockoutContainerInput
            {
                ExecutionId = this.ExecutionId,
                UpdateUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, bool, object>(GetProgress)),
                ReexecuteUrl = this.ExecutionInfo.CanReExecute ? ReExecutePage.BuildUrl(this.ExecutionId, false) : string.Empty,
                ReexecuteFromLastFailedUrl = this.ExecutionInfo.CanReExecute && this.ExecutionInfo.Legacy ? ReExecutePage.BuildUrl(this.ExecutionId, true) : string.Empty,
                DetailsUrl = ExecutionDetailsPage.BuildUrl(this.ExecutionId),
                CancelUrl = this.ExecutionInfo.CanCancel ? DynamicHttpHandling.GetProcessRequestDelegateUrl(ExecutionInProgressPage.CancelExecution) + "?executionId=" + this.ExecutionId : string.Empty,
                RedirectUrl = redirectUrl
            };
        }

        private static bool IsLocalUrl(string url)
        {
            return !string.IsNullOrEmpty(url)
                && url[0] == '/'
                && (url.Length == 1 || (url[1] != '/' && url[1] != '\\'));
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static async Task<object> GetProgress(int executionId, string logEntryToken, bool showDebug)
        {
            var execution = await new DB.Context(false).Executions_GetExecutionAsync(executionId);
            var securedTask = execution.ExecutionMode_Code == ExecutionMode.Build ? SecuredTask.ExecutionsViewDetails : SecuredTask.ChangeScript_View;
            WebUserContext.ValidatePrivileges(securedTask, null, execution.Application_Id, execution.Environment_Id);

            // The token tells the status query which log entries the client already has. The reply
            // returns NextLogEntryToken, so each poll fetches only newer entries.
            var token = ExecutionLogToken.Parse(logEntryToken);
            var status = await ExecutionStatus.GetStatusAsync(executionId, token, showDebug);
            // A run that has not ended is measured against the current UTC time. The "hh\:mm\:ss"
            // format covers only the hours, minutes and seconds parts, so whole days are not
            // shown.
            var elapsedTime = (execution.End_Date ?? DateTime.UtcNow) - execution.Start_Date;

            string redirectUrl = null;
            // The redirect URL is filled only for builds and points at the build overview; other
            // modes send null.
            if (execution.ExecutionMode_Code == ExecutionMode.Build)
            {
                var buildInfo = BuildMasterExecutionInfo.Create(execution);
                redirectUrl = BuildOverviewPage.BuildUrl(buildInfo.ApplicationId.Value, buildInfo.ReleaseNumber, buildInfo.BuildNumber);
            }

            return new
            {
                redirectUrl,
                status = status.CurrentOperation,
                statusCode = execution.ExecutionStatus_Code,
                runState = execution.ExecutionRunState_Code,
                canceled = execution.CanceledOn_Date != null,
                startTime = WUtil.FormatUtcDateTime(execution.Start_Date, DateTimeFormat.Date24Hour),
                elapsedTime = elapsedTime.ToString("hh\\:mm\\:ss"),
                actualTime = (string)null,
                percentComplete = status.PercentComplete,
                messages = status.Log.Select(e => new LogEntryJsonObject(e)),
                serviceError = status.ServiceError,
                nextLogEntryToken = status.NextLogEntryToken.ToString(),
                applicationName = PrivobexLib.ApplicationName
            };
        }
        [Privobex.Web.Handlers.AjaxMethod]
        [ForceManualTaskValidation]
        internal static void CancelExecution(HttpContext context)
        {
            // The executionId query value must be present and numeric, or int.Parse throws before
            // any lookup.
            var executionId = int.Parse(context.Request.QueryString["executionId"]);
            // The kind is found by trying the build, change-script and manual tables in that
            // order. The first match checks its own privilege, cancels the run and redirects. An
            // ID that matches none of them falls through with no response change.
            var buildExecution = DB.Builds_GetExecution(executionId);
            if (buildExecution != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ExecutionsCancel, null, buildExecution.Application_Id, buildExecution.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                // A cancelled build goes to its build overview, while the other kinds return to
                // this page.
                context.Response.RedirectAndCompleteRequest(BuildOverviewPage.BuildUrl(buildExecution.Application_Id, buildExecution.Release_Number, buildExecution.Build_Number));
                return;
            }

            var dbExecution = DB.DatabaseChangeScripts_GetExecution(executionId);
            if (dbExecution != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ChangeScript_Execute, null, dbExecution.Application_Id, dbExecution.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(executionId));
                return;
            }

            var manualExecution = DB.Executions_GetManualExecution(executionId);
            if (manualExecution != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ExecutionsCancel);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(executionId));
                return;
            }
        }

        /// <summary>
        /// A null redirectUrl is passed along as is, since RedirectUrl is an optional query
        /// argument.
        /// </summary>
        public static string BuildUrl(int executionId, string redirectUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionInProgressPage>(Arg(nameof(ExecutionId), executionId), Arg(nameof(RedirectUrl), redirectUrl));
        }

        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        protected override void CreateChildControls()
        {
            if (this.ExecutionInfo == null)
                throw new HttpException(404, $"Execution ID #{this.ExecutionId} was not found.");

            this.Title = this.ExecutionInfo.PageTitle;

            // Duration makes this compare the distance between the start date and now, in either
            // direction, against ten seconds.
            if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending && this.ExecutionInfo.StartDate.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(10))
            {
                // Execution started some time ago, but is still pending, something is jammed. Redir to execution details page.
                this.Context.Response.RedirectAndCompleteRequest(ExecutionDetailsPage.BuildUrl(this.ExecutionInfo.Id));
                return;
            }

            // The breadcrumb is added before the content container, so it renders above it.
            this.AddBreadcrumb();

            this.MainContent.Add(
                new Privobex.Web.Controls.Layout.ContentContainer(
                    new InfoBox(
                        InfoBoxType.Note,
                        new Div(
                            $"No executions can occur when the {PrivobexLib.ApplicationName} service is not running. Visit the ",
                            SharedSimplePage.HasAdminPrivileges ? new A(SharedSimplePage.AdminOverviewBuildUrl(), "administration section") : new Span("administration section"),
                            " to start the service.",
                            new P("Refresh this page to hide this message once the service is started.")
                        )
                    )
                    {
                        // The note is built every time but shown only when the service warning
                        // applies. Only admins get the link to the administration section; others
                        // see plain text.
                        Visible = SharedSimplePage.ShowServiceWarning
                    },
                    new SharedSimplePage.KnockoutContainer(this)
                    {
                        EntryPoint = "ExecutionInProgressPage.Init",
                        InputArguments = this.GetKnockoutContainerInput()
                    }
                )
            );
        }

        private sealed class LogEntryJsonObject
        {
            public LogEntryJsonObject(ExecutionLogEntry entry)
            {
                this.text = entry.Message;
                // The levels are compared by order: anything below Information is "debug", then
                // "info" up to Warning, then "warning" up to Error, and Error or above is "error".
                this.@class = entry.Level < Diagnostics.MessageLevel.Information
                    ? "debug"
                    : entry.Level < Diagnostics.MessageLevel.Warning
                        ? "info"
                        : entry.Level < Diagnostics.MessageLevel.Error
                            ? "warning"
                            : "error";
            }

            public string text { get; }
            public string @class { get; }
        }
    }
}
