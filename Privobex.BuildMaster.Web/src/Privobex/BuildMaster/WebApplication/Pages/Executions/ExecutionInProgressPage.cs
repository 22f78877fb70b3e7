/*
 * Shows the live progress page for one execution and serves the AJAX calls that page makes. On
 * load, the execution summary is fetched and privileges are checked per execution mode from
 * mode-specific records that load lazily. A Knockout container is then rendered with URLs for
 * polling, re-execution, details and cancelling. GetProgress and CancelExecution are static
 * handlers, so they reload the execution themselves and repeat the privilege checks instead of
 * relying on page state. Redirect targets come either from a query-string URL that IsLocalUrl
 * accepts or from the execution's mode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using Privobex.BuildMaster.Applications.ImportExport;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.ManualExecutions;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.LegacyFeatures;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Windows.ServiceApplication.Issues;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.WebApplication.Pages.Executions
{
    /// <summary>
    /// On top of the ExecutionViewLog task required here, ValidatePrivileges below picks a task
    /// according to the execution mode.
    /// </summary>
    [CanonicalUrl("/executions/execution-in-progress")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ExecutionViewLog)]
    [ApplicationNavigationCategory(CoreLayout.PrimaryApplicationNavigationCategory.Builds)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class ExecutionInProgressPage : ExecutionInProgressPageBase, IScopedByApplication, IScopedByEnvironment, IPrivilegesValidator
    {
        /// <summary>
        /// Each Lazy loads its mode's record on first use and caches it, so ValidatePrivileges,
        /// AddBreadcrumb and GetKnockoutContainerInput share one lookup per page instance.
        /// </summary>
        private Lazy<BuildExecutions_Extended> getBuildExecution;
        private Lazy<BuildTriggerExecutions_Extended> getBuildTriggerExecution;
        private Lazy<DatabaseChangeScriptExecutions_Extended> getChangeScriptExecution;
        private Lazy<ManualExecutions_Extended> getManualExecution;

        public ExecutionInProgressPage()
        {
            // A loader returns null without querying when ExecutionInfo is null or its mode
            // differs. For a Build execution, only getBuildExecution hits the database and the
            // other three yield null.
            getBuildExecution = new Lazy<BuildExecutions_Extended>(() => this.ExecutionInfo?.ModeCode != ExecutionMode.Build ? null : DB.Builds_GetExecution(this.ExecutionId));
            getBuildTriggerExecution = new Lazy<BuildTriggerExecutions_Extended>(() => this.ExecutionInfo?.ModeCode != ExecutionMode.BuildTrigger ? null : DB.Executions_GetBuildTriggerExecution(this.ExecutionId));
            getChangeScriptExecution = new Lazy<DatabaseChangeScriptExecutions_Extended>(() => this.ExecutionInfo?.ModeCode != ExecutionMode.DatabaseChangeScript ? null : DB.DatabaseChangeScripts_GetExecution(this.ExecutionId));
            getManualExecution = new Lazy<ManualExecutions_Extended>(() => this.ExecutionInfo?.ModeCode != ExecutionMode.Manual ? null : DB.Executions_GetManualExecution(this.ExecutionId));
        }

        public int? ApplicationId => this.ExecutionInfo.ApplicationId;
        public CoreLayout.PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => null;
        public int? EnvironmentId => this.ExecutionInfo.EnvironmentId;

        /// <summary>
        /// Create is given the open context, so the combined info is built before the using block
        /// disposes that context.
        /// </summary>
        public override ICombinedExecutionPageInfo GetExecutionInfo()
        {
            using (var context = new DB.Context())
            {
                var execution = context.Executions_GetExecution(ExecutionId);
                return BuildMasterExecutionInfo.Create(execution, context);
            }
        }
        /// <summary>
        /// Checks the four mode records in turn and validates against the first one that exists.
        /// Each loader answers only for its own mode, so at most one is non-null. Returns without
        /// checking when the execution is missing, leaving CreateChildControls to raise the 404.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.ExecutionInfo == null)
                return;

            var buildMessage = this.getBuildExecution.Value;
            if (buildMessage != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ExecutionViewLog, applicationId: buildMessage.Application_Id, environmentId: buildMessage.Environment_Id);
                return;
            }

            var deployMessage = this.getBuildTriggerExecution.Value;
            if (deployMessage != null)
            {
                // Build trigger executions are scoped to the application only, with no
                // environment.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ExecutionViewLog, applicationId: deployMessage.Application_Id);
                return;
            }

            var changeScriptMessage = this.getChangeScriptExecution.Value;
            if (changeScriptMessage != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DatabaseViewLog, applicationId: changeScriptMessage.Application_Id, environmentId: changeScriptMessage.Environment_Id);
                return;
            }

            var manualMessage = this.getManualExecution.Value;
            if (manualMessage != null)
            {
                // The stored configuration XML is deserialized only to find which kind of manual
                // execution it is, since the kind decides the required task.
                var manExec = (ManualExecution)Persistence.DeserializeFromPersistedObjectXml(manualMessage.Execution_Configuration);
                if (manExec is CloneApplicationExecution)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ApplicationManage);
                    return;
                }
                else if (manExec is IssueSourceExecution ise)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.IssuesManageLocal, applicationId: ise.ApplicationId);
                    return;
                }
            }

            // Reached by manual executions of any other kind and by modes with none of the four
            // records; these need the global management task.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Global_ManageGlobalAppsUsers);
        }

        /// <summary>
        /// Calls the base first so its resources stay included, then adds three more client
        /// resources.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();
            this.IncludeClientResources
            (
                WebResources.Uninclused.jquery_cookie,
                PrivobexLibWebCR.jqui_core,
                PrivobexLibWebCR.AH
            );
        }

        /// <summary>
        /// Adds at most one banner. Builds show their creation date, change scripts show "Execution
        /// #" with the id, and manual executions get a breadcrumb banner; build trigger executions
        /// and other modes get none.
        /// </summary>
        public override void AddBreadcrumb()
        {
            var buildMessage = this.getBuildExecution.Value;
            var changeScriptMessage = this.getChangeScriptExecution.Value;
            var manualExecutionMessage = this.getManualExecution.Value;

            if (buildMessage != null)
                this.MainContent.Add(new ApplicationNavigationBanner(buildMessage.Application_Id, WUtil.FormatUtcDateTime(buildMessage.CreatedOn_Date, DateTimeFormat.Short), buildMessage));
            else if (changeScriptMessage != null)
                this.MainContent.Add(new ApplicationNavigationBanner(changeScriptMessage.Application_Id, "Execution #" + changeScriptMessage.Execution_Id, changeScriptMessage));
            else if (manualExecutionMessage != null)
                this.MainContent.Add(new BreadcrumbBanner(manualExecutionMessage));
        }

        /// <summary>
        /// Chooses the redirect in this order: a query-string RedirectUrl that IsLocalUrl accepts,
        /// then a mode-derived URL for manual or build executions, otherwise null. Actions that
        /// aren't available get an empty string instead of a URL. CancelUrl carries executionId as
        /// a query argument for CancelExecution to parse, and UpdateUrl is bound to GetProgress.
        /// </summary>
        public override KnockoutContainerInput GetKnockoutContainerInput()
        {
            string redirectUrl = null;

            if (!string.IsNullOrEmpty(this.RedirectUrl) && IsLocalUrl(this.RedirectUrl))
            {
                redirectUrl = this.RedirectUrl;
            }
            else if (this.ExecutionInfo.ModeCode == ExecutionMode.Manual)
            {
                redirectUrl = BuildRedirectUrl(this.getManualExecution.Value);
            }
            else if (this.ExecutionInfo.ModeCode == ExecutionMode.Build)
            {
                redirectUrl = BuildRedirectUrl(this.ExecutionInfo);
            }

            return new KnockoutContainerInput
            {
                ExecutionId = this.ExecutionId,
                UpdateUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, bool, object>(GetProgress)),
                ReexecuteUrl = this.ExecutionInfo.CanReExecute ? ReExecutePage.BuildUrl(this.ExecutionId, false) : string.Empty,
                ReexecuteFromLastFailedUrl = this.ExecutionInfo.CanReExecute && this.ExecutionInfo.Legacy ? ReExecutePage.BuildUrl(this.ExecutionId, true) : string.Empty,
                DetailsUrl = ExecutionDetailsPage.BuildUrl(this.ExecutionId),
                CancelUrl = this.ExecutionInfo.CanCancel ? DynamicHttpHandling.GetProcessRequestDelegateUrl(new Action<HttpContext>(CancelExecution)) + "?executionId=" + this.ExecutionId : string.Empty,
                RedirectUrl = redirectUrl,
                CanShowDebug = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Global_ShowExecutionDebugLogs, applicationId: this.ExecutionInfo.ApplicationId, environmentId: this.ExecutionInfo.EnvironmentId)
            };
        }
        /// <summary>
        /// Leaving out redirectUrl lets GetKnockoutContainerInput fall back to the mode-derived
        /// redirect.
        /// </summary>
        public static string BuildUrl(int executionId, string redirectUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionInProgressPage>
            (
                Arg("ExecutionId", executionId),
                Arg("RedirectUrl", redirectUrl)
            );
        }
        /// <summary>
        /// Honoured only when IsLocalUrl accepts it; otherwise it is ignored.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        protected override void CreateChildControls()
        {
            // The title is set before the null check, so it uses the null-conditional and stays
            // null for a missing execution.
            this.Title = this.ExecutionInfo?.PageTitle;
            
            if (this.ExecutionInfo == null)
                throw new HttpException(404, string.Format("Execution ID #{0} was not found.", ExecutionId));
            else if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending && this.ExecutionInfo.StartDate.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(10))
            {
                // Reached for a pending execution whose start time is more than 10 seconds away in
                // either direction, since Duration makes the gap absolute. For example, one
                // scheduled 5 minutes ahead gives 300 s, which is over 10, so it goes to the
                // details page; one due in 3 s stays here.
                Context.Response.RedirectAndCompleteRequest(ExecutionDetailsPage.BuildUrl(this.ExecutionInfo.Id));
                return;
            }

            // The banner is added before the content container so it renders above it.
            this.AddBreadcrumb();

            // Only users with the global management task get a link to the administration page;
            // others see the same words as plain text.
            this.MainContent.Add(new ContentContainer(
                
                new InfoBox(InfoBoxType.Warning, new Div("No executions can occur when the " + PrivobexLib.ApplicationName + " service is not running. Visit the ", !WebUserContext.CanPerformTask(BuildMasterSecuredTask.Global_ManageGlobalAppsUsers) ? (ISimpleControl)new Span("administration section") : new A(AdministrationOverviewPage.BuildUrl(), "administration section"), " to start the service.", new P("Refresh this page to hide this message once the service is started.")))
                {
                    // The warning shows only when the service reports Stopped and the
                    // configuration does not ask to ignore that.
                    Visible = !BuildMasterConfig.Web.IgnoreServiceWarning && ServiceUtil.GetStatus() == ExtendedServiceStatus.Stopped
                },
                new KnockoutContainer(this)
                {
                    EntryPoint = "ExecutionInProgressPage.Init",
                    InputArguments = this.GetKnockoutContainerInput()
                }
            ));
        }

        /// <summary>
        /// Being static, it cannot use the page's lazy records, so it loads the execution itself
        /// and repeats the per-mode privilege checks. Unlike the page, build trigger executions are
        /// also scoped to the environment here, and a manual execution with no record falls to the
        /// global task.
        /// </summary>
        [AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static async Task<object> GetProgress(int executionId, string logEntryToken, bool showDebug)
        {
            using (var db = new BuildMaster.Data.DB.Context())
            {
                var execution = await db.Executions_GetExecutionAsync(executionId);

                // Privileges follow the same per-mode rules as the page itself.
                if (execution.ExecutionMode_Code == ExecutionMode.Manual)
                {
                    var manualInfo = await db.Executions_GetManualExecutionAsync(execution.Execution_Id);
                    var manConfig = manualInfo == null ? null : (ManualExecution)Persistence.DeserializeFromPersistedObjectXml(manualInfo.Execution_Configuration);
                    if (manConfig is CloneApplicationExecution)
                        WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ApplicationManage);
                    else if (manConfig is IssueSourceExecution ise)
                        WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.IssuesManageLocal, applicationId: ise.ApplicationId);
                    else
                        WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Global_ManageGlobalAppsUsers);
                }
                else if (execution.ExecutionMode_Code == ExecutionMode.Build || execution.ExecutionMode_Code == ExecutionMode.BuildTrigger || execution.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript)
                {
                    WebUserContext.ValidatePrivileges(execution.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript ? BuildMasterSecuredTask.DatabaseViewLog : BuildMasterSecuredTask.ExecutionViewLog, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);
                }
                else
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Global_ManageGlobalAppsUsers);
                }

                // Lacking the debug-log task quietly turns debug output off instead of failing the
                // request.
                if (showDebug)
                {
                    if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Global_ShowExecutionDebugLogs, applicationId: execution.Application_Id, environmentId: execution.Environment_Id))
                        showDebug = false;
                }

                // The parsed token goes to GetStatusAsync, and the response returns
                // status.NextLogEntryToken as a string in the same form.
                var token = ExecutionLogToken.Parse(logEntryToken);

                var status = await ExecutionStatus.GetStatusAsync(executionId, token, showDebug, db);
                // A running execution is measured up to now. For example, one started at 10:00:00
                // with no end date, polled at 10:01:30, gives 00:01:30.
                var elapsedTime = (execution.End_Date ?? DateTime.UtcNow) - execution.Start_Date;

                string redirectUrl = null;
                // The redirect is recomputed on every call with the page's mode rules, but without
                // the query-string override.
                if (execution.ExecutionMode_Code == ExecutionMode.Manual)
                {
                    var manExec = await db.Executions_GetManualExecutionAsync(execution.Execution_Id);
                    redirectUrl = BuildRedirectUrl(manExec);
                }
                else if (execution.ExecutionMode_Code == ExecutionMode.Build)
                {
                    redirectUrl = BuildRedirectUrl(BuildMasterExecutionInfo.Create(execution, db));
                }

                // These property names become the field names of the JSON returned to the caller.
                return new
                {
                    redirectUrl = redirectUrl,
                    currentGroup = status.CurrentOperation,
                    executionStatus = execution.ExecutionStatus_Code,
                    runStatus = execution.ExecutionRunState_Code,
                    isCanceled = execution.CanceledOn_Date != null,
                    startDate = WUtil.FormatUtcDateTime(execution.Start_Date),
                    elapsedTime = elapsedTime.ToString("hh\\:mm\\:ss"),
                    status = (string)null,
                    percentComplete = status.PercentComplete,
                    log = from e in status.Log
                          select new LogEntryJsonObject(e),
                    serviceError = status.ServiceError,
                    nextLogEntryToken = status.NextLogEntryToken.ToString(),
                    appName = PrivobexLib.ApplicationName
                };
            }
        }
        /// <summary>
        /// Reads executionId from the query string, where int.Parse throws if it is missing or not
        /// a number. It then tries build, change script and manual records in that order, and for
        /// the first match checks the cancel privilege before issuing the cancel. Builds redirect
        /// to their build overview and the others back to this page; an id matching none of the
        /// three produces no redirect.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        internal static void CancelExecution(HttpContext context)
        {
            var executionId = int.Parse(context.Request.QueryString["executionId"]);
            var build = DB.Builds_GetExecution(executionId);
            if (build != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ExecutionCancel, applicationId: build.Application_Id, environmentId: build.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                context.Response.RedirectAndCompleteRequest(BuildOverviewPage.BuildUrl(build.Application_Id, build.Release_Number, build.Build_Number));
                return;
            }
            var dbDeploy = DB.DatabaseChangeScripts_GetExecution(executionId);
            if (dbDeploy != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DatabaseCancelExecution, applicationId: dbDeploy.Application_Id, environmentId: dbDeploy.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(executionId));
                return;
            }
            var manualExec = DB.Executions_GetManualExecution(executionId);
            if (manualExec != null)
            {
                // Cancelling a manual execution requires the global management task, whatever its
                // kind.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Global_ManageGlobalAppsUsers);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(executionId));
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || char.IsWhiteSpace(url[0]) || url.Any(char.IsControl))
                return false;
            if (url[0] == '/' || url[0] == '\\')
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');

            int end = url.IndexOfAny(new[] { '/', '\\', '?', '#' });
            var firstSegment = end < 0 ? url : url.Substring(0, end);
            return firstSegment.IndexOf(':') < 0 && Uri.TryCreate(url, UriKind.Relative, out _);
        }

        /// <summary>
        /// Needs an application id, because ApplicationId.Value throws when it is null; callers use
        /// it only for build executions.
        /// </summary>
        private static string BuildRedirectUrl(ICombinedExecutionPageInfo executionInfo)
        {
            return BuildOverviewPage.BuildUrl(executionInfo.ApplicationId.Value, executionInfo.ReleaseNumber, executionInfo.BuildNumber);
        }
        /// <summary>
        /// Issue source executions with an application go to that application's issues overview,
        /// narrowed to the release when ReleaseId is set. Imports go to the imported application if
        /// one is found by name, and legacy feature detection goes to its overview page. Any other
        /// kind, or an import whose application is not found, yields null, meaning no redirect.
        /// </summary>
        private static string BuildRedirectUrl(ManualExecutions_Extended manExec)
        {
            var config = (ManualExecution)Persistence.DeserializeFromPersistedObjectXml(manExec.Execution_Configuration);
            if (config is IssueSourceExecution ise && ise.ApplicationId != null)
            {
                var releaseNumber = ise.ReleaseId == null ? null : DB.Releases_GetReleaseById(ise.ReleaseId)?.Release_Number;
                return IssuesOverviewPage.BuildUrl(ise.ApplicationId.Value, releaseNumber);
            }
            if (config is ImportApplicationExecution ieae && !string.IsNullOrWhiteSpace(ieae.ApplicationName))
            {
                var application = DB.Applications_GetApplication(null, ieae.ApplicationName)
                    ?.Applications_Extended.FirstOrDefault();

                if (application != null)
                    return ApplicationOverviewPage.BuildUrl(application.Application_Id);
            }
            else if (config is LegacyFeatureDetectionExecution)
            {
                return LegacyFeaturesOverviewPage.BuildUrl();
            }

            return null;
        }

        private sealed class LogEntryJsonObject
        {
            public LogEntryJsonObject(ExecutionLogEntry entry)
            {
                this.text = entry.Message;
                // Relies on MessageLevel ordering: below Information is "debug", below Warning
                // "info", below Error "warning", and Error or above "error".
                this.@class = entry.Level < MessageLevel.Information ? "debug" : (entry.Level < MessageLevel.Warning ? "info" : (entry.Level < MessageLevel.Error ? "warning" : "error"));
            }
            public string text { get; }
            public string @class { get; }
        }
    }
}
