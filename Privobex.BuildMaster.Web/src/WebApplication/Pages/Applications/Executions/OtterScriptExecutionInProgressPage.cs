/*
 * Renders a live status page for a single OtterScript execution and serves the data the page polls
 * for. The execution row is loaded lazily once per request from the ExecutionId query argument and
 * shared by the application and environment scope, the privilege check and the control tree.
 * CreateChildControls either redirects stale pending executions to the details page or builds a
 * Knockout container. It passes that container URLs for GetProgress, which returns status, timing
 * estimates and new log entries, and for CancelExecution, which cancels and redirects back here.
 * Both handlers reload the execution and check permissions themselves.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deploy;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseDetails;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Data;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.DynamicImage;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [SecuredTaskRequired(SecuredTask.ExecutionView)]
    [ApplicationCanonicalUrl("/executions/otterscript-execution-in-progress")]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class OtterScriptExecutionInProgressPage : ApplicationPageBase, IScopedByEnvironment, IPrivilegesValidater
    {
        /// <summary>
        /// Holds the execution row; the query runs on the first read of Value and its result,
        /// including null, is reused for the rest of the request.
        /// </summary>
        private Lazy<BuildExecutions_Extended> getExecution;

        /// <summary>
        /// CancelExecution uses this to redirect back to the page after cancelling.
        /// </summary>
        public static string BuildUrl(int applicationId, int executionId)
        {
            return BuildBaseUrl<OtterScriptExecutionInProgressPage>(applicationId, Arg("ExecutionId", executionId));
        }

        public OtterScriptExecutionInProgressPage()
        {
            // ExecutionId is read when Value is first used, not here, so the query string must
            // already be bound by then.
            this.getExecution = new Lazy<BuildExecutions_Extended>(
                delegate()
                {
                    // An absent optional ExecutionId stays 0, which yields null without a database
                    // call; for a positive id, First throws if the procedure returns no row.
                    if (this.ExecutionId <= 0)
                        return null;
                    else
                        return StoredProcs.Builds_GetExecution(this.ExecutionId).Execute().First();
                }
            );
        }

        [QueryStringArgument(IsOptional=true)]
        public int ExecutionId { get; set; }

        public override int ApplicationId
        {
            get
            {
                // With no execution, the application scope comes from the base page instead.
                var execution = this.getExecution.Value;
                if (execution != null)
                    return execution.Application_Id;
                else
                    return base.ApplicationId;
            }
        }
        int? IScopedByEnvironment.EnvironmentId
        {
            get 
            { 
                // Null when there is no execution or when the execution has no environment.
                var execution = this.getExecution.Value;
                if (execution != null)
                    return execution.Environment_Id;
                else
                    return null;
            }
        }

        void IPrivilegesValidater.ValidatePrivileges()
        {
            var execution = this.getExecution.Value;

            // Without an execution no privilege check runs here; CreateChildControls then adds no
            // controls.
            if (execution == null)
                return;

            // Checks ExecutionView against the execution's own application and environment rather
            // than any values in the request.
            WebUserContext.ValidatePrivileges(
                SecuredTask.ExecutionView,
                null,
                execution.Application_Id,
                execution.Environment_Id,
                null
            );
        }

        protected override void CreateChildControls()
        {
            var showDebug = this.Request.Cookies["ShowLiveDebug"] != null ? Request.Cookies["ShowLiveDebug"].Value == "Y" : true;

            var execution = this.getExecution.Value;
            if (execution == null)
            {
                return;
            }

            // A pending execution whose start is more than 10 seconds away from now, in either
            // direction, goes to the details page. For example, a start 30 seconds ago gives a
            // difference of -30 s, whose Duration of 30 s exceeds 10, so the page redirects; a
            // start 5 seconds ahead stays here.
            if (execution.ExecutionStatus_Name == ExecutionStatus.Pending)
            {
                var difference = execution.ExecutionStart_Date.Subtract(DateTime.UtcNow);
                if (difference.Duration() > TimeSpan.FromSeconds(10))
                {
                    this.Response.Redirect(OtterScriptExecutionDetailsPage.BuildUrl(execution.Execution_Id));
                    return;
                }
            }

            // Gives, for example, "Execution Status for App 1.2 (Build 7)", with " to " and the
            // environment name added when there is an environment.
            Title = string.Format("Execution Status for {0} {1} (Build {2})", execution.Application_Name, execution.Release_Name, execution.Build_Number);
            if (execution.Environment_Id.HasValue)
                Title += " to " + execution.Environment_Name;

            // Without ReleaseReExecute or ReleaseCancel, the matching retry or cancel URLs below
            // are sent as empty strings.
            bool canReexecute = WebUserContext.CanPerformTask(SecuredTask.ReleaseReExecute, null, execution.Application_Id, execution.Environment_Id, null);
            bool canCancel = WebUserContext.CanPerformTask(SecuredTask.ReleaseCancel, null, execution.Application_Id, execution.Environment_Id, null);
            // The client script starts at the named entry point and receives these arguments;
            // GetProgressUrl wraps GetProgress, taking execution id, log sequence and debug flag.
            var inProgressStatus = new KnockoutContainer<OtterScriptExecutionInProgressPage>()
            {
                EntryPoint = "OtterScriptExecutionInProgressPage.Init",
                AdditionalDependencies = { PrivobexLibCR.jquery_cookie, PrivobexLibCR.jqui.jquery_ui_progressbar, WebResources.PrivobexLibWeb.AH },
                InputArguments = new
                {
                    GetProgressUrl = DynamicHttpHandling.GetJavascriptDataUrl<int, int, bool, object>(GetProgress),
                    ExecutionId = this.ExecutionId,
                    RetryUrl = canReexecute ? ReExecutePage.BuildUrl(this.ExecutionId, false) : string.Empty,
                    RetryFailedUrl = canReexecute ? ReExecutePage.BuildUrl(this.ExecutionId, true) : string.Empty,
                    HomeUrl = ExecutionDetailsPage.BuildUrl(this.ExecutionId),
                    CancelUrl = canCancel ? DynamicHttpHandling.GetProcessRequestDelegateUrl(CancelExecution) + "?executionId=" + this.ExecutionId : string.Empty
                }
            };

            var breadcrumb = new Breadcrumb();
            breadcrumb.AddExecutionLinks(this.ExecutionId);

            // The warning box is shown only when the service reports Stopped and the configuration
            // does not ignore that warning.
            this.MainContent.Add(
                breadcrumb,
                new InfoBox(InfoBox.InfoBoxTypes.Warning, new Control[]{
                    new Div("The BuildMaster service is not running, therefore no executions can occur. Visit the ",
                    new SecuredLink { NavigateUrl = AdminOverviewPage.BuildUrl(), Text = "adminstration section", Tasks = new[] { SecuredTask.UserAdminView, SecuredTask.ServiceAdminView } }, " to start the service.",
                    new P("Please refresh the page to hide this message once the service is started.")
                ) { IsIdRequired = false }}
                ) { Visible = !WebConfig.IgnoreServiceWarning && ServiceUtil.GetStatus() == ExtendedServiceStatus.Stopped },
                inProgressStatus
            );
        }

        /// <summary>
        /// Because of ForceManualTaskValidation, the method reloads the execution and checks
        /// ExecutionView itself, throwing SecurityException when the user lacks it.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        [WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static object GetProgress(int executionId, int logEntrySequence, bool showDebug)
        {
            var execution = StoredProcs.Builds_GetExecution(executionId).Execute().First();

            if (!WebUserContext.CanPerformTask(SecuredTask.ExecutionView, null, execution.Application_Id, execution.Environment_Id, null))
                throw new SecurityException();

            TimeSpan? estimatedDuration = null;
            // An estimate is looked up only when the execution has a run context hash; a null
            // result leaves the estimate null, and so also the progress.
            if (execution.RunContextHash_Bytes != null)
            {
                var result = StoredProcs.Executions_GetEstimatedDuration(execution.Initial_DeploymentPlan_Id, execution.RunContextHash_Bytes).Execute();
                if (result != null)
                    estimatedDuration = TimeSpan.FromTicks(result.Duration_Ticks);
            }

            // Fetches log entries from the given sequence onward. Debug entries are requested only
            // when the caller asks for them and also holds ExecutionViewDebug; the bool passes
            // through YNIndicator to the string the procedure takes.
            var logEntries = StoredProcs.Executions_GetPartialExecutionLog(executionId, logEntrySequence, (string)(YNIndicator)(showDebug && WebUserContext.CanPerformTask(SecuredTask.ExecutionViewDebug, null, execution.Application_Id, execution.Environment_Id, null)))
                .Enumerate()
                .ToList();

            // The release link is offered only once the execution has succeeded.
            string releaseUrl = (execution.ExecutionStatus_Name == ExecutionStatus.Succeeded) ? BuildOverviewPage.BuildUrl(execution.Application_Id, execution.Release_Number, execution.Build_Number) : null;

            // While the execution runs, the duration is measured up to the current time.
            var end = execution.ExecutionEnded_Date ?? DateTime.UtcNow;

            object status = null;
            var failed = false;
            // Any exception from the service status call sets error and leaves status null, so the
            // poll still returns timing and log data.
            try
            {
                status = ServiceUtil.GetOtterScriptExecutionStatus(executionId);
            }
            catch
            {
                failed = true;
            }

            var duration = end.Subtract(execution.ExecutionStart_Date);
            return new
            {
                status = status,
                executionStatus = execution.ExecutionStatus_Name,
                runningSince = WUtil.FormatUtcDateTime(execution.ExecutionStart_Date),
                complete = execution.ExecutionStatus_Name != ExecutionStatus.Pending,
                logDuration = duration.ToString(@"hh\:mm\:ss"),
                estimatedDuration = estimatedDuration == null ? null : estimatedDuration.Value.Add(TimeSpan.FromSeconds(1)).ToString(@"hh\:mm\:ss"),
                estimatedProgress = estimatedDuration == null ? null : (long?)(((duration.Ticks * 100) / estimatedDuration.Value.Ticks)),
                logEntries = logEntries.Select(entry => new NewLogEntryJsonObject(entry)),
                releaseUrl = releaseUrl,
                error = failed
            };
        }

        [ForceManualTaskValidation]
        internal static void CancelExecution(HttpContext context)
        {
            // int.Parse throws when executionId is missing or not a number.
            int executionId = int.Parse(context.Request.QueryString["executionId"]);
            var execution = StoredProcs.Builds_GetExecution(executionId).Execute().First();

            if (!WebUserContext.CanPerformTask(SecuredTask.ReleaseCancel, null, execution.Application_Id, execution.Environment_Id, null))
                throw new SecurityException();

            // The cancel runs only after the permission check above has passed for the execution's
            // application and environment.
            StoredProcs.Executions_CancelExecution(executionId).Execute();

            context.Response.Redirect(BuildUrl(execution.Application_Id, executionId));
        }

        /// <summary>
        /// Shapes one log entry for the client; the lower-case property names are the JSON field
        /// names the poll returns.
        /// </summary>
        private sealed class NewLogEntryJsonObject
        {
            public NewLogEntryJsonObject(BuildExecution_ActionGroupActionLogEntries entry)
                : this(entry.LogEntry_Level)
            {
                this.text = entry.LogEntry_Text;
                this.bepa = entry.BuildExecution_ActionGroupAction_Id;
                this.sequence = entry.LogEntry_Sequence;
            }
            public NewLogEntryJsonObject(ScopedExecutionLogEntries entry)
                : this(entry.LogEntry_Level)
            {
                // This source stores text as bytes, decoded as UTF-8, and its scope sequence fills
                // the same bepa field used for action ids.
                this.text = Encoding.UTF8.GetString(entry.LogEntry_Text);
                this.bepa = entry.Scope_Sequence;
                this.sequence = entry.LogEntry_Sequence;
            }
            private NewLogEntryJsonObject(int level)
            {
                // Maps level to a CSS class: 0 gives debug, 1 to 10 info, 11 to 20 warning, above
                // 20 error. For example, 15 gives warning, and a negative level gives info.
                this.@class = level == 0 ? "debug" : (level <= 10) ? "info" : (level <= 20) ? "warning" : "error";
            }

            public string text { get; }
            public string @class { get; }
            public int bepa { get; }
            public int sequence { get; }
        }
    }
}
