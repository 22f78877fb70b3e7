/*
 * Shows one execution while it runs and answers the Ajax calls that drive that view. A page
 * instance reads ExecutionId from the query string and loads the execution lazily. Depending on
 * the execution's mode, it then loads the pipeline-stage build execution or the change-script
 * execution. These cached lookups feed ApplicationId, the environment scope and the privilege
 * check. GetProgress and CancelExecution are static and load their own records on each call, so
 * they share no state with a page instance and check privileges themselves. LogEntryJsonObject
 * reshapes each log entry for the JSON reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls.BootstrapControls;
using Privobex.Web.HttpArgs;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [ApplicationCanonicalUrl("/executions/execution-in-progress")]
    [SecuredTaskRequired(SecuredTask.Builds_View)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class ExecutionInProgressPage : ApplicationSimplePageBase, IScopedByEnvironment, IPrivilegesValidator
    {
        /// <summary>
        /// Each Lazy runs its lookup at most once per page instance. The two detail lookups read
        /// getExecution.Value first, so the execution is always loaded before either of them.
        /// </summary>
        private readonly Lazy<Executions_Extended> getExecution;
        private readonly Lazy<BuildExecutions_Extended> getBuildExecution;
        private readonly Lazy<DatabaseChangeScriptExecutions_Extended> getChangeScriptExecution;

        public ExecutionInProgressPage()
        {
            // An ExecutionId of 0 or below yields null without a query. That includes 0, the int
            // default, which applies when the optional argument is absent.
            this.getExecution = new Lazy<Executions_Extended>(
                () => this.ExecutionId <= 0 ? null : DB.Executions_GetExecution(this.ExecutionId)
            );
            // If the execution is missing, the null-conditional gives null, which is not
            // PipelineStageTarget, so this also yields null. Builds_GetBuildExecution is called
            // only for pipeline-stage executions, and the change-script lookup below follows the
            // same pattern.
            this.getBuildExecution = new Lazy<BuildExecutions_Extended>(
                () => this.getExecution.Value?.ExecutionMode_Code != Domains.ExecutionMode.PipelineStageTarget ? null : DB.Builds_GetBuildExecution(this.ExecutionId)
            );
            this.getChangeScriptExecution = new Lazy<DatabaseChangeScriptExecutions_Extended>(
                () => this.getExecution.Value?.ExecutionMode_Code != Domains.ExecutionMode.DatabaseChangeScript ? null : DB.DatabaseChangeScripts_GetExecution(this.ExecutionId)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int ExecutionId { get; set; }

        /// <summary>
        /// Falls back to the base ApplicationId when no execution was found, for example when
        /// ExecutionId is absent or 0.
        /// </summary>
        public override int ApplicationId => this.getExecution.Value?.Application_Id ?? base.ApplicationId;

        int? IScopedByEnvironment.EnvironmentId => this.getExecution.Value?.Environment_Id;

        public static string BuildUrl(int applicationId, int executionId)
        {
            return BuildBaseUrl<ExecutionInProgressPage>(applicationId, Arg(nameof(ExecutionId), executionId));
        }

        /// <summary>
        /// If no execution is found, no check is made here. A pipeline-stage run requires
        /// Builds_View and a change-script run requires ChangeScripts_Deploy, each scoped to that
        /// run's application and environment. A mode that matches neither reaches the end without a
        /// call.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.getExecution.Value == null)
                return;

            var buildExec = this.getBuildExecution.Value;
            if (buildExec != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.Builds_View, null, buildExec.Application_Id, buildExec.Environment_Id);
                return;
            }
            var scriptExec = this.getChangeScriptExecution.Value;
            if (scriptExec != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ChangeScripts_Deploy, null, scriptExec.Application_Id, scriptExec.Environment_Id);
                return;
            }
        }

        [AjaxMethod, WriteExceptionsAsText, ForceManualTaskValidation]
        private static async Task<object> GetProgress(int executionId, string logEntryToken, bool showDebug)
        {
            var execution = await new DB.Context(false).Executions_GetExecutionAsync(executionId);
            // The privilege check is done here by hand, before any status or log is read.
            // Pipeline-stage runs need Builds_View and every other mode needs
            // ChangeScripts_Deploy, scoped to the run's application and environment.
            WebUserContext.ValidatePrivileges(execution.ExecutionMode_Code == Domains.ExecutionMode.PipelineStageTarget ? SecuredTask.Builds_View : SecuredTask.ChangeScripts_Deploy, null, execution.Application_Id, execution.Environment_Id);

            // The incoming string is parsed into a token and passed with showDebug to
            // GetStatusAsync. The reply returns nextLogEntryToken as a string, the same form this
            // parameter takes.
            var token = ExecutionLogToken.Parse(logEntryToken);
            var status = await ExecutionStatus.GetStatusAsync(executionId, token, showDebug);

            string link = null;

            // A build link is produced only for a completed pipeline-stage run whose status is
            // anything but Error. A running, failed or change-script run leaves link null.
            if (execution.ExecutionRunState_Code == Domains.ExecutionRunState.Completed && execution.ExecutionStatus_Code != Domains.ExecutionStatus.Error && execution.ExecutionMode_Code == Domains.ExecutionMode.PipelineStageTarget)
            {
                var exec = await new DB.Context(false).Builds_GetBuildExecutionAsync(executionId);
                link = BuildOverviewPage.BuildUrl(exec.Application_Id, exec.Release_Number, exec.Build_Number);
            }

            // length subtracts Start_Date from End_Date, or from the current UTC time while the
            // run has not ended. For example, a start of 10:00:00 and an end of 10:42:07 give
            // "00:42:07". elapsed is always null.
            return new
            {
                currentOperation = status.CurrentOperation,
                status = execution.ExecutionStatus_Code,
                runState = execution.ExecutionRunState_Code,
                wasCanceled = execution.CanceledOn_Date != null,
                started = WUtil.FormatUtcDateTime(execution.Start_Date),
                length = ((execution.End_Date ?? DateTime.UtcNow) - execution.Start_Date).ToString("hh\\:mm\\:ss"),
                elapsed = (string)null,
                percent = status.PercentComplete,
                log = status.Log.Select(e => new LogEntryJsonObject(e)),
                buildLink = link,
                serviceError = status.ServiceError,
                nextLogEntryToken = status.NextLogEntryToken.ToString()
            };
        }

        [AjaxMethod, ForceManualTaskValidation]
        internal static void CancelExecution(HttpContext context)
        {
            // int.Parse throws when executionId is missing or not numeric. A build execution is
            // tried first and a change-script execution second, and whichever is found decides
            // which cancel privilege is checked before the cancel. Afterwards the browser is
            // redirected back to this page, and if neither record exists nothing is cancelled.
            var executionId = int.Parse(context.Request.QueryString["executionId"]);
            var buildExec = DB.Builds_GetBuildExecution(executionId);
            if (buildExec != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.Builds_Cancel, null, buildExec.Application_Id, buildExec.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(buildExec.Application_Id, executionId));
                return;
            }
            var scriptExec = DB.DatabaseChangeScripts_GetExecution(executionId);
            if (scriptExec != null)
            {
                WebUserContext.ValidatePrivileges(SecuredTask.ChangeScripts_Cancel, null, scriptExec.Application_Id, scriptExec.Environment_Id);
                DB.Executions_CancelExecution(executionId);
                context.Response.Redirect(BuildUrl(scriptExec.Application_Id, executionId));
                return;
            }
        }

        private sealed class LogEntryJsonObject
        {
            public LogEntryJsonObject(ExecutionLogEntry entry)
            {
                this.text = entry.Message;
                // The level is matched by threshold: below Information gives "debug", below
                // Warning "info", below Error "warning", and anything else "error". For example, a
                // Warning entry is not below Warning but is below Error, so it gets "warning".
                this.@class = entry.Level < MessageLevel.Information
                    ? "debug"
                    : entry.Level < MessageLevel.Warning
                    ? "info"
                    : entry.Level < MessageLevel.Error
                    ? "warning"
                    : "error";
            }

            public string text { get; }

            /// <summary>
            /// The @ prefix lets the C# keyword class serve as a property name. The properties are
            /// named text and class.
            /// </summary>
            public string @class { get; }
        }
    }
}
