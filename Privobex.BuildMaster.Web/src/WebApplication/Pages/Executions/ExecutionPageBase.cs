/*
 * Provides a base page for execution views that exposes the ExecutionId read from the query
 * string. It loads the execution's details once, on first use, from an abstract method that each
 * derived page implements. ExecutionData turns those details into display strings and flags, using
 * FormatTimeSpan for the run time.
 */
using System;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal abstract class ExecutionPageBase : BuildMasterSimplePage
    {
        private Lazy<BuildMasterExecutionInfo> getExecutionInfo;

        public ExecutionPageBase()
        {
            // Wrapping the abstract call in Lazy defers it until ExecutionInfo is first read. By
            // then the derived class is fully constructed, and the lookup runs at most once per
            // page instance.
            this.getExecutionInfo = new Lazy<BuildMasterExecutionInfo>(this.GetExecutionInfo);
        }

        public abstract BuildMasterExecutionInfo GetExecutionInfo();

        [QueryStringArgument]
        public int ExecutionId { get; set; }
        public BuildMasterExecutionInfo ExecutionInfo => this.getExecutionInfo.Value;

        /// <summary>
        /// Picks the unit by size. Under a minute it prints seconds with two significant digits:
        /// 5.432 becomes "5.4s" and 45.6 becomes "46s". Under an hour it prints whole minutes and
        /// seconds, so 125 seconds becomes "2min 5s". Otherwise it prints whole hours and minutes
        /// with hours not capped at 24, so 26.5 hours becomes "26h 30min".
        /// </summary>
        protected static string FormatTimeSpan(TimeSpan time)
        {
            double totalSeconds = time.TotalSeconds;

            if (totalSeconds < 60)
                return string.Format("{0:G2}s", totalSeconds);

            double totalMinutes = time.TotalMinutes;
            if (totalMinutes < 60)
                return string.Format("{0}min {1}s", (int)totalMinutes, time.Seconds);
            return string.Format("{0}h {1}min", (int)time.TotalHours, time.Minutes);
        }

        public sealed class ExecutionData
        {
            private static string GetConflatedStatus(string runState, string status)
            {
                // show (naturally informative) run state, unless it's completed, 
                // in which case we use the status field instead
                return runState == ExecutionRunState.Completed ? Privobex.BuildMaster.Data.Domains.ExecutionStatus.GetName(status) : ExecutionRunState.GetName(runState);
            }

            public ExecutionData(BuildMasterExecutionInfo execution)
            {
                this.applicationName = execution.ApplicationName;
                this.environmentName = execution.EnvironmentName;
                this.startTime = WUtil.FormatUtcDateTime(execution.StartDate);
                this.endTime = WUtil.FormatUtcDateTime(execution.EndDate);
                // A run without an end date is measured up to the current UTC time.
                this.runTime = FormatTimeSpan((execution.EndDate ?? DateTime.UtcNow) - execution.StartDate);
                this.relativeRunTime = AH.RelativeDate(execution.StartDate, DateTime.UtcNow);
                this.status = GetConflatedStatus(execution.RunStateCode, execution.StatusCode);
                // True for a pending run whose start is more than one second after now.
                this.futureExecution = execution.RunStateCode == ExecutionRunState.Pending && execution.StartDate.Subtract(DateTime.UtcNow) > TimeSpan.FromSeconds(1);
                // Flags a pending run whose scheduled start is more than 20 seconds in the past,
                // for example one due 21 seconds ago that has still not started.
                this.possiblyFrozenExecution = execution.RunStateCode == ExecutionRunState.Pending && execution.StartDate.AddSeconds(20) < DateTime.UtcNow;
                // createdBy is null when there is no creator user name, instead of a formatted
                // string built from an empty name.
                this.createdBy = string.IsNullOrEmpty(execution.CreatedByUserName) ? null : WUtil.FormatFriendlyUserActionTime(execution.CreatedByUserName, execution.CreatedOnDate);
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
        }
    }
}
