/*
 * Builds the view models for one execution and its related executions. GetModelsAsync reads the
 * executions in one read-uncommitted transaction, removes duplicate IDs and orders them. It then
 * starts the log query for the primary execution and asks the service for each execution's live
 * status. Last, it pairs every execution with its status. Only the primary execution's model
 * carries log lines, and all models share the same last log sequence. The nested comparers handle
 * deduplication and ordering, and LogEntry turns raw log rows into text plus a level class name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AH;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Web.Pages;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds.Promotions;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal sealed class ExecutionModel
    {
        /// <summary>
        /// One log line for display: the raw level and bytes are kept as given and only converted
        /// when Message or Class is read.
        /// </summary>
        public sealed class LogEntry
        {
            private readonly MessageLevel level;
            private readonly byte[] message;

            public LogEntry(MessageLevel level, byte[] message)
            {
                this.level = level;
                this.message = message;
            }

            /// <summary>
            /// The bytes are decoded as UTF-8, and a null body yields an empty string rather than
            /// null.
            /// </summary>
            public string Message => (this.message != null) ? PrivobexLib.UTF8Encoding.GetString(this.message) : string.Empty;

            public string Class
            {
                get
                {
                    // Thresholds are checked from the highest level down. Any level at or above
                    // Error maps to "error", one between Warning and Error maps to "warning", and
                    // anything below Information falls through to "debug".
                    if (this.level >= MessageLevel.Error)
                        return "error";
                    if (this.level >= MessageLevel.Warning)
                        return "warning";
                    if (this.level >= MessageLevel.Information)
                        return "info";
                    return "debug";
                }
            }
        }

        /// <summary>
        /// Treats log rows as duplicates when they share both execution ID and sequence number;
        /// GetModelsAsync uses it to drop repeated rows from the log query.
        /// </summary>
        private sealed class ScopedLogEntryComparer : IEqualityComparer<ScopedExecutionLogEntries>
        {
            public static ScopedLogEntryComparer Instance { get; } = new ScopedLogEntryComparer();

            public bool Equals(ScopedExecutionLogEntries x, ScopedExecutionLogEntries y)
            {
                if (x == y)
                    return true;
                if (x == null || y == null)
                    return false;
                return x.Execution_Id == y.Execution_Id && x.LogEntry_Sequence == y.LogEntry_Sequence;
            }

            /// <summary>
            /// Hashing on the sequence alone stays consistent with Equals, because rows that
            /// compare equal always have the same sequence.
            /// </summary>
            public int GetHashCode(ScopedExecutionLogEntries obj) => obj.LogEntry_Sequence.GetHashCode();
        }

        /// <summary>
        /// Supplies both the ID-based equality used by Distinct and the ordering used by Sort in
        /// GetModelsAsync.
        /// </summary>
        private sealed class ExecutionComparer : IEqualityComparer<Executions_Related>, IComparer<Executions_Related>
        {
            public static ExecutionComparer Instance { get; } = new ExecutionComparer();

            public int Compare(Executions_Related x, Executions_Related y)
            {
                if (x == y)
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return +1;

                // A pipeline stage is placed ahead of a stage target whatever their IDs. Every
                // other pair, including two of the same mode, is ordered by ascending execution
                // ID, and a null sorts first.
                if (x.ExecutionMode_Code == ExecutionMode.PipelineStage && y.ExecutionMode_Code == ExecutionMode.PipelineStageTarget)
                    return -1;
                if (x.ExecutionMode_Code == ExecutionMode.PipelineStageTarget && y.ExecutionMode_Code == ExecutionMode.PipelineStage)
                    return +1;

                return x.Execution_Id.CompareTo(y.Execution_Id);
            }

            public bool Equals(Executions_Related x, Executions_Related y)
            {
                if (x == y)
                    return true;
                if (x == null || y == null)
                    return false;
                return x.Execution_Id == y.Execution_Id;
            }

            public int GetHashCode(Executions_Related obj) => obj.Execution_Id.GetHashCode();
        }

        private bool CanCancel
        {
            get
            {
                // Pipeline and build-trigger executions need the build-cancel right scoped to the
                // execution's application and environment; every other mode needs the
                // manual-cancel right with no scope.
                if (this.Mode == ExecutionMode.PipelineStageTarget || this.Mode == ExecutionMode.PipelineStage || this.Mode == ExecutionMode.BuildTrigger)
                {
                    return WebUserContext.CanPerformTask(
                        BuildMasterSecuredTask.Builds_CancelExecution,
                        default,
                        this.Execution.Application_Id,
                        this.Execution.Environment_Id,
                        default
                    );
                }
                else
                {
                    return WebUserContext.CanPerformTask(
                        BuildMasterSecuredTask.Executions_CancelManualExecution,
                        default,
                        default,
                        default,
                        default
                    );
                }
            }
        }
        private string getReexecuteUrl()
        {
            // A re-execute link is offered only for pipeline or build-trigger executions that
            // belong to a promotion and that the user may cancel; otherwise the result is null.
            if (Mode == ExecutionMode.PipelineStageTarget || Mode == ExecutionMode.PipelineStage || Mode == ExecutionMode.BuildTrigger)
            {
                if (Execution.Promotion_Id != null && CanCancel)
                    return ScheduleExecutionPage.BuildUrl(Execution.Promotion_Id.Value);
            }

            return null;
        }

        private ExecutionModel(Executions_Related execution, int? percentComplete, OperationStatus operationStatus, IReadOnlyList<LogEntry> log, int? maxSequence, bool serviceError)
        {
            this.Execution = execution;
            this.PercentComplete = percentComplete;
            this.CurrentOperation = operationStatus;
            this.Log = log;
            this.MaxLogSequence = maxSequence;
            this.ServiceError = serviceError;
        }

        public int Id => this.Execution.Execution_Id;

        public string Status => this.Execution.ExecutionStatus_Code;

        public string RunState => this.Execution.ExecutionRunState_Code;

        public string Mode => this.Execution.ExecutionMode_Code;

        public string Title
        {
            get
            {
                // For example, a stage target with index 0 and plan "Deploy" gets the title
                // "Target: 1. Deploy". Modes other than stage and target use the manual execution
                // type name, or an empty string when that is null.
                return Switch<string, string>(this.Mode)
                    .Case(ExecutionMode.PipelineStage, "Stage: " + this.Execution.PipelineStage_Name)
                    .Case(ExecutionMode.PipelineStageTarget, $"Target: {this.Execution.PipelineStageTarget_Index + 1}. " + this.Execution.Plan_Name)
                    .Default(this.Execution.ManualExecutionType_Name ?? "")
                    .End();
            }
        }
        public bool Canceled => this.Execution.CanceledOn_Date.HasValue;
        public string StartTime => WUtil.FormatUtcDateTime(this.Execution.Start_Date);
        /// <summary>
        /// An unfinished execution is measured up to the current UTC time. The hh format shows only
        /// the hours part of the span, so a run of 1 day 2 hours renders as "02:00:00".
        /// </summary>
        public string ElapsedTime => ((this.Execution.End_Date ?? DateTime.UtcNow) - this.Execution.Start_Date).ToString(@"hh\:mm\:ss");
        public string ReexecuteUrl => getReexecuteUrl();
        public string DetailsUrl => ExecutionDetailsPage.BuildUrl(this.Id, true);
        public string CancelUrl => Ajax.GetUrl((Func<System.Web.HttpContext, Task>)ExecutionInProgressPage.CancelExecution) + "?executionId=" + this.Id;

        public int? PercentComplete { get; }

        public OperationStatus CurrentOperation { get; }

        public IReadOnlyList<LogEntry> Log { get; }

        public int? MaxLogSequence { get; }

        /// <summary>
        /// ServiceError and Execution are left out when Newtonsoft.Json serializes the model.
        /// </summary>
        [JsonIgnore]
        public bool ServiceError { get; }
        [JsonIgnore]
        public Executions_Related Execution { get; }

        public static async Task<IEnumerable<ExecutionModel>> GetModelsAsync(int primaryExecutionId, int nextLogSequence, bool includeDebugLogs)
        {
            using (var db = new Context())
            {
                // All reads below run in one read-uncommitted transaction, so rows that a running
                // execution is still writing can be read without waiting on their locks.
                db.BeginTransaction(IsolationLevel.ReadUncommitted);
                var allExecutions = (await db.Executions_GetExecutionAndRelatedAsync(primaryExecutionId).ConfigureAwait(false)).Distinct(ExecutionComparer.Instance).ToList();
                allExecutions.Sort(ExecutionComparer.Instance);
                // Throws if the related-execution query did not return the primary execution.
                var primary = allExecutions.First(e => e.Execution_Id == primaryExecutionId);

                // The log query is started here but awaited only after the status calls, so it can
                // proceed while statuses are fetched. Debug entries are requested only when the
                // caller asks for them and the user may view debug logs for the primary
                // execution's application and environment.
                var logTask = db.Executions_GetPartialExecutionLogAsync(
                    primaryExecutionId,
                    nextLogSequence,
                    includeDebugLogs && WebUserContext.CanPerformTask(BuildMasterSecuredTask.Executions_ViewDebugLogs, default, primary.Application_Id, primary.Environment_Id, default),
                    500
                );

                var statuses = new SortedList<int, ActiveExecutionStatus>(allExecutions.Count);
                foreach (var execution in allExecutions)
                {
                    // A failing status call is caught and recorded as a null status, so one
                    // unreachable execution does not stop the others from being listed; its model
                    // then has no percent complete or current operation.
                    try
                    {
                        var status = ServiceUtil.GetExecutionStatus(execution.Execution_Id);
                        statuses[execution.Execution_Id] = status;
                    }
                    catch
                    {
                        statuses[execution.Execution_Id] = null;
                    }
                }

                var log = (await logTask.ConfigureAwait(false)).Distinct(ScopedLogEntryComparer.Instance).ToList();
                var lines = new List<LogEntry>(log.Count);
                // num ends as the highest sequence among the returned rows, because they are
                // visited in ascending order; with no rows it stays at nextLogSequence. For
                // example, rows 41 to 43 give 43, and an empty result with nextLogSequence 41
                // gives 41.
                var num = nextLogSequence;
                foreach (var entry in log.OrderBy(e => e.LogEntry_Sequence))
                {
                    num = entry.LogEntry_Sequence;
                    lines.Add(new LogEntry((MessageLevel)entry.LogEntry_Level, entry.LogEntry_Text));
                }

                var models = new List<ExecutionModel>(allExecutions.Count);
                foreach (var e in allExecutions)
                {
                    bool serviceError = !statuses.TryGetValue(e.Execution_Id, out var status);
                    // Every model receives the same MaxLogSequence, but only the primary
                    // execution's model receives the log lines; the others get null.
                    models.Add(
                        new ExecutionModel(
                            e,
                            status?.OverallPercentComplete,
                            status?.CurrentOperation,
                            e.Execution_Id == primaryExecutionId ? lines : null,
                            num,
                            serviceError
                        )
                    );
                }

                return models;
            }
        }
    }
}
