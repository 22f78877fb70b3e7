/*
 * Serves as the base for pages that show one execution. The page takes ExecutionId from the query
 * string and loads the execution on demand: reading ExecutionInfo calls the subclass's
 * GetExecutionInfo through a Lazy, so the result is fetched once and reused. ExecutionData turns
 * that info into display strings and flags. Times and flags are computed against the current UTC
 * time when ExecutionData is built.
 */
using System;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Data;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.WebApplication.Pages.Executions
{
    internal abstract class ExecutionPageBase : BuildMasterSimplePage
    {
        /// <summary>
        /// Deferring the call to first use keeps the abstract GetExecutionInfo from running inside
        /// the constructor, where ExecutionId still holds its default of zero.
        /// </summary>
        private readonly Lazy<ICombinedExecutionPageInfo> getExecutionInfo;

        public ExecutionPageBase()
        {
            this.getExecutionInfo = new Lazy<ICombinedExecutionPageInfo>(this.GetExecutionInfo);
        }

        [QueryStringArgument]
        public int ExecutionId
        {
            get;
            set;
        }

        public ICombinedExecutionPageInfo ExecutionInfo => this.getExecutionInfo.Value;

        /// <summary>
        /// Picks the unit by size. For example, 4.56 seconds becomes "4.6s" (G2 keeps two
        /// significant digits), 150 seconds becomes "2min 30s", and 5400 seconds becomes "1h
        /// 30min".
        /// </summary>
        protected static string FormatTimeSpan(TimeSpan time)
        {
            double seconds = time.TotalSeconds;
            if (seconds < 60)
                return string.Format("{0:G2}s", seconds);
            double min = time.TotalMinutes;
            if (min < 60)
                return string.Format("{0}min {1}s", (int)min, time.Seconds);

            return string.Format("{0}h {1}min", (int)time.TotalHours, time.Minutes);
        }

        public abstract ICombinedExecutionPageInfo GetExecutionInfo();

        /// <summary>
        /// Computes every value once, in its constructor, so later reads see the times as they were
        /// at that moment.
        /// </summary>
        public sealed class ExecutionData
        {
            public ExecutionData(ICombinedExecutionPageInfo execution)
            {
                this.applicationName = execution.ApplicationName;
                this.environmentName = execution.EnvironmentName;
                this.startTime = WUtil.FormatUtcDateTime(execution.StartDate, DateTimeFormat.DayDate);
                this.endTime = WUtil.FormatUtcDateTime(execution.EndDate, DateTimeFormat.DayDate);
                // An execution with no end date is measured up to now, so a running execution
                // shows its elapsed time so far.
                this.runTime = FormatTimeSpan((execution.EndDate ?? DateTime.UtcNow) - execution.StartDate);
                this.relativeRunTime = AH.RelativeDate(execution.StartDate, DateTime.UtcNow);
                this.status = GetConflatedStatus(execution.RunStateCode, execution.StatusCode);
                // A pending execution counts as future when its start is more than a second
                // after now.
                this.futureExecution = (execution.RunStateCode == ExecutionRunState.Pending) && (execution.StartDate.Subtract(DateTime.UtcNow) > TimeSpan.FromSeconds(1));
                // Flags a pending execution whose start time passed more than 20 seconds ago.
                this.possiblyFrozenExecution = (execution.RunStateCode == ExecutionRunState.Pending) && (execution.StartDate.AddSeconds(20) < DateTime.UtcNow);
                // When there is no creator name, createdBy is null rather than a formatted string.
                this.createdBy = string.IsNullOrEmpty(execution.CreatedByUserName) ? null : WUtil.FormatFriendlyUserActionTime(execution.CreatedByUserName, execution.CreatedOnDate, DateTimeFormat.DayDate);
                this.driftDetected = execution.DriftDetected;
                this.serverName = execution.ServerName;
                this.serverUrl = execution.ServerUrl;
            }

            public string applicationName { get; }
            public string environmentName { get; }
            public string startTime { get; }
            public string endTime { get; }
            public string runTime { get; }
            public string relativeRunTime { get; }
            public string status { get; }

            public bool futureExecution { get; }
            public bool possiblyFrozenExecution { get; }
            public string createdBy { get; }
            public bool? driftDetected { get; }
            public string serverName { get; }
            public string serverUrl { get; }

            /// <summary>
            /// Once an execution has completed, its outcome status is shown. Before that, its run
            /// state is shown instead.
            /// </summary>
            private static string GetConflatedStatus(string runState, string status)
            {
                if (runState == ExecutionRunState.Completed)
                    return DataDomain<ExecutionStatus>.GetName(status);
                else
                    return DataDomain<ExecutionRunState>.GetName(runState);
            }
        }
    }
}
