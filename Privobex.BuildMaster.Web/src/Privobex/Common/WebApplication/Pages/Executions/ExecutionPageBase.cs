/*
 * Provides a base for execution pages that take an ExecutionId from the query string and load the
 * execution's details once through a derived class's GetExecutionInfo. ExecutionData flattens
 * those details into display strings and flags: formatted dates and run time, a single status, and
 * markers for executions still pending before or well after their start time.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Executions
{
    internal abstract class ExecutionPageBase : SharedSimplePage
    {
        Lazy<ICombinedExecutionPageInfo> getExecutionInfo;

        [QueryStringArgument]
        public int ExecutionId { get; set; }

        public ExecutionPageBase()
        {
            // The Lazy defers the abstract call until ExecutionInfo is first read, so the derived
            // override never runs inside this constructor, and the info is fetched at most once
            // per page instance.
            this.getExecutionInfo = new Lazy<ICombinedExecutionPageInfo>(this.GetExecutionInfo);
        }

        public ICombinedExecutionPageInfo ExecutionInfo => this.getExecutionInfo.Value;

        public abstract ICombinedExecutionPageInfo GetExecutionInfo();

        /// <summary>
        /// Picks a unit by size, for example 9.87s gives "9.9s" (G2 keeps two significant digits),
        /// 125s gives "2min 5s", and 3725s gives "1h 2min". Negative spans fall into the first
        /// branch.
        /// </summary>
        protected static string FormatTimeSpan(TimeSpan time)
        {
            double sec = time.TotalSeconds;
            if (sec < 60.0) return string.Format("{0:G2}s", sec); // anything less than a minute, use floating point seconds

            double min = time.TotalMinutes;
            if (min < 60.0) return string.Format("{0}min {1}s", (int)min, time.Seconds); // less than 1 hour, use minutes/seconds

            return string.Format("{0}h {1}min", (int)time.TotalHours, time.Minutes); // more than 1 hour, use hours/minutes
        }

        public sealed class ExecutionData
        {
            public ExecutionData(ICombinedExecutionPageInfo execution)
            {
                this.applicationName = execution.ApplicationName;
                this.environmentName = execution.EnvironmentName;
                this.startTime = FormatUtcDateTime(execution.StartDate);
                this.endTime = FormatUtcDateTime(execution.EndDate);
                this.runTime = FormatTimeSpan(
                    (execution.EndDate ?? DateTime.UtcNow) - execution.StartDate
                );
                this.relativeRunTime = AH.RelativeDate(execution.StartDate.UtcDateTime, DateTime.UtcNow);

                this.status = GetConflatedStatus(execution.RunStateCode, execution.StatusCode);
                // True only for a pending execution whose start is more than one second ahead of
                // now.
                this.futureExecution = execution.RunStateCode == ExecutionRunState.Pending && (execution.StartDate.Subtract(DateTime.UtcNow) > TimeSpan.FromSeconds(1));
                // True only for a pending execution whose start is more than 20 seconds in the
                // past; since both flags need Pending with opposite start times, they are never
                // both set.
                this.possiblyFrozenExecution = execution.RunStateCode == ExecutionRunState.Pending && execution.StartDate.AddSeconds(20) < DateTime.UtcNow;
                // Stays null when there is no creator name instead of formatting an empty one.
                this.createdBy = string.IsNullOrEmpty(execution.CreatedByUserName) ? null : FormatFriendlyUserActionTime(execution.CreatedByUserName, execution.CreatedOnDate, DateTimeFormat.Default);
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

            private static string GetConflatedStatus(string runState, string status)
            {
                // Once completed, the outcome status is shown; before that, the run state is
                // shown, for example a pending execution shows its run-state name.
                return runState == ExecutionRunState.Completed ? DataDomain<ExecutionStatus>.GetName(status) : DataDomain<ExecutionRunState>.GetName(runState);
            }
        }
    }
}
