/*
 * Builds the details page for an execution that records a scoped log. Both lazy fields load the
 * execution from the database once, on first use. OnLoad sends a run that is still executing to
 * the in-progress page, unless the NoAutoRedirect flag is set. CreateChildControls sends an
 * execution without the new-log indicator to the older details page. Otherwise it passes a
 * Knockout container the execution summary, unit-test counts, a tree of log scopes with their
 * preloaded entries, and URLs for loading entries, viewing tests and cancelling. GetLogEntries, an
 * ajax method, later serves the entries of one scope and checks log permission again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [CanonicalUrl("/executions/otterscript-execution-details")]
    [SecuredTaskRequired(SecuredTask.ExecutionView)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class OtterScriptExecutionDetailsPage : BuildMasterPage, IScopedByApplication, IScopedByEnvironment, IApplicationPage
    {
        private const int MaxInlineLogCount = 100;
        /// <summary>
        /// Runs the stored procedure only when Value is first read, and at most once per page
        /// instance; the lambda reads ExecutionId at that moment, so query-string binding must
        /// already have happened.
        /// </summary>
        private Lazy<Builds_GetExecutionExtended.Builds_GetExecutionExtended_Output> info;
        /// <summary>
        /// First throws when the procedure returns no row for ExecutionId, so any scope property or
        /// page step reading this fails for an unknown execution.
        /// </summary>
        private Lazy<Data.Tables.BuildExecutions_Extended> executionInfo;

        public OtterScriptExecutionDetailsPage()
        {
            this.info = new Lazy<Builds_GetExecutionExtended.Builds_GetExecutionExtended_Output>(() => StoredProcs.Builds_GetExecutionExtended(this.ExecutionId).Execute());
            this.executionInfo = new Lazy<Data.Tables.BuildExecutions_Extended>(() => this.info.Value.BuildExecutions_Extended.First());
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }

        [YNQueryStringArgument(IsOptional = true)]
        public bool? NoAutoRedirect { get; set; }

        /// <summary>
        /// Each scope interface reads executionInfo, so evaluating any of them triggers the
        /// database load.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.executionInfo.Value.Application_Id;
        int? IScopedByEnvironment.EnvironmentId => this.executionInfo.Value.Environment_Id;
        PrimaryApplicationNavigationCategory? IApplicationPage.ApplicationNavigationCategory => null;
        int IApplicationPage.ApplicationId => this.executionInfo.Value.Application_Id;

        /// <summary>
        /// Passing true for noAutoRedirect makes OnLoad show this page even while the execution is
        /// still running.
        /// </summary>
        public static string BuildUrl(int executionId, bool? noAutoRedirect = null)
        {
            return BuildBaseUrl<OtterScriptExecutionDetailsPage>(Arg("ExecutionId", executionId), Arg("NoAutoRedirect", noAutoRedirect));
        }

        protected override void OnLoad(EventArgs e)
        {
            // Both null and false count as "redirect"; the check happens before base.OnLoad, and
            // Response.Redirect(url) ends the response, so later page steps do not run.
            if (this.NoAutoRedirect != true && this.executionInfo.Value.ExecutionStatus_Name == ExecutionStatus.Executing)
                this.Response.Redirect(ExecutionInProgressPage.BuildUrl(this.executionInfo.Value.Application_Id, this.ExecutionId));

            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            Data.Tables.BuildExecutions_Extended execution = this.executionInfo.Value;

            // The return stops control building after the redirect is issued.
            if (!(YNIndicator)execution.UseNewExecutionLog_Indicator)
            {
                this.RedirectAndCompleteRequest(ExecutionDetailsPage.BuildUrl(execution.Execution_Id));
                return;
            }

            // For example, application "Web", release "1.2", build "5" gives "Web 1.2 Build 5,
            // <formatted start> Execution".
            this.Title = string.Format(
                "{0} {1} Build {2}, {3} Execution",
                execution.Application_Name,
                execution.Release_Name,
                execution.Build_Number,
                WUtil.FormatUtcDateTime(execution.ExecutionStart_Date));

            // Both permissions are checked against this execution's application and environment:
            // control decides whether a cancel URL is sent, and log viewing is passed to the log
            // procedures as a Y/N string.
            bool canControlExecutionTasks = WebUserContext.CanPerformTask(SecuredTask.ExecutionControl, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);
            bool canViewLogs = WebUserContext.CanPerformTask(SecuredTask.ExecutionLogsView, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);

            var testResults = StoredProcs.BuildTestResults_GetTestResults(this.ExecutionId, null).Execute().ToList();

            // With a null scope the procedure returns entries across all scopes; the lookup groups
            // them by scope sequence and yields an empty sequence for scopes with none.
            var warningLogsByScope = (from e in StoredProcs.Executions_GetLogEntries(this.ExecutionId, null, 20, (string)(YNIndicator)canViewLogs).Enumerate()
                                      select new ScopedExecutionLogEntryData(e)).ToLookup(e => e.scopeSeq);

            // Each scope takes its own entries from the lookup, and scopes are grouped by parent
            // sequence, with top-level scopes under key 0.
            var scopesByParent = (from s in StoredProcs.Executions_GetExecutionLogScopes(this.ExecutionId).Enumerate()
                                  select new ScopedExecutionLogData(s, warningLogsByScope[s.Scope_Sequence])).ToLookup(s => s.parentSeq);

            var scopes = new KnockoutContainer<OtterScriptExecutionDetailsPage>
            {
                EntryPoint = "BmOtterScriptExecutionDetailsPage.Init",
                InputArguments = Tuple.Create(
                    new ExecutionData(execution),
                    new UnitTestData(testResults),
                    new LogTree(scopesByParent),
                    DynamicHttpHandling.GetJavascriptDataUrl<int, int, IEnumerable<ScopedExecutionLogEntryData>>(GetLogEntries),
                    TestResultsPage.BuildUrl(this.ExecutionId),
                    canControlExecutionTasks ? DynamicHttpHandling.GetProcessRequestDelegateUrl(OtterScriptExecutionInProgressPage.CancelExecution) + "?executionId=" + this.ExecutionId : string.Empty,
                    this.ExecutionId,
                    canViewLogs
                ),
                AdditionalDependencies =
                {
                    WebResources.buildmaster.otterscriptexecutiondetails_css
                }
            };
            
            // The last breadcrumb is the current execution and has an empty URL.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { execution.Application_Name, ApplicationOverviewPage.BuildUrl(execution.Application_Id) },
                    { "Release " + execution.Release_Name, ReleaseOverviewPage.BuildUrl(execution.Application_Id, execution.Release_Number) },
                    { "Build " + execution.Build_Number, BuildOverviewPage.BuildUrl(execution.Application_Id, execution.Release_Number, execution.Build_Number) },
                    { WUtil.FormatUtcDateTime(execution.ExecutionStart_Date), string.Empty }
                },
                scopes
            );
        }

        /// <summary>
        /// Examples: 5.67s gives "5.7s" (two significant digits), 125s gives "2min 5s", 3725s gives
        /// "1h 2min"; a negative span, such as a start in the future, also takes the seconds
        /// branch.
        /// </summary>
        private static string FormatTimeSpan(TimeSpan time)
        {
            double totalSeconds = time.TotalSeconds;
            if (totalSeconds < 60)
                return $"{totalSeconds:G2}s";

            double totalMinutes = time.TotalMinutes;
            if (totalMinutes < 60)
                return $"{(int)totalMinutes}min {time.Seconds}s";

            return $"{(int)time.TotalHours}h {time.Minutes}min";
        }
        /// <summary>
        /// Loads the execution only to find its application and environment for the permission
        /// check, then returns every entry of one scope with no count limit.
        /// </summary>
        [AjaxMethod]
        private static IEnumerable<ScopedExecutionLogEntryData> GetLogEntries(int executionId, int scopeSequence)
        {
            var info = StoredProcs.Builds_GetExecution(executionId).Enumerate().ToList().FirstOrDefault()
                ?? throw new InvalidOperationException("Execution does not exist.");

            bool canViewLogs = WebUserContext.CanPerformTask(SecuredTask.ExecutionLogsView, applicationId: info.Application_Id, environmentId: info.Environment_Id);

            // The entry list is materialized here, but the projection to
            // ScopedExecutionLogEntryData runs when the caller enumerates the result.
            return from e in StoredProcs.Executions_GetLogEntries(executionId, scopeSequence, null, (string)(YNIndicator)canViewLogs).Enumerate().ToList()
                   select new ScopedExecutionLogEntryData(e);
        }

        /// <summary>
        /// Summarizes the test results into counts and a status: 8 passed of 10 gives "Failed", and
        /// zero tests gives 0 &gt;= 0, so "Succeeded".
        /// </summary>
        private sealed class UnitTestData {
            public UnitTestData(IList<Data.Tables.BuildTestResults_Extended> testResults) {
                this.totalUnitTests = testResults.Count;
                this.passedUnitTests = testResults.Count(t => t.TestStatus_Code == TestStatusCodes.Passed);
            }

            public int passedUnitTests { get; }
            public int totalUnitTests { get; }
            public string status => this.passedUnitTests >= this.totalUnitTests ? "Succeeded" : "Failed";
        }

        /// <summary>
        /// Turns the execution row into display strings and flags for the client.
        /// </summary>
        private sealed class ExecutionData
        {
            public ExecutionData(Data.Tables.BuildExecutions_Extended execution)
            {
                this.environmentName = execution.Environment_Name;
                this.startTime = WUtil.FormatUtcDateTime(execution.ExecutionStart_Date);
                this.endTime = WUtil.FormatUtcDateTime(execution.ExecutionEnded_Date);
                // An execution with no end date measures up to now, so a running or pending one
                // shows its elapsed time so far.
                this.runTime = FormatTimeSpan((execution.ExecutionEnded_Date ?? DateTime.UtcNow) - execution.ExecutionStart_Date);
                this.relativeRunTime = AH.RelativeDate(execution.ExecutionStart_Date, DateTime.UtcNow);
                // A Yes warning indicator overrides the status name, whatever the execution status
                // is.
                this.status = execution.WarningLogEntry_Indicator == YN.Yes ? "Warning" : execution.ExecutionStatus_Name;
                // True only for a pending run whose start time is more than one second after now.
                this.futureExecution = execution.ExecutionStatus_Name == ExecutionStatus.Pending && (execution.ExecutionStart_Date.Subtract(DateTime.UtcNow) > TimeSpan.FromSeconds(1));
                // Flags a pending run whose start time is more than 20 seconds in the past: start
                // 12:00:00 and now 12:00:25 gives true.
                this.possiblyFrozenExecution = execution.ExecutionStatus_Name == ExecutionStatus.Pending && execution.ExecutionStart_Date.AddSeconds(20) < DateTime.UtcNow;
                this.createdBy = WUtil.FormatFriendlyUserActionTime(execution.CreatedBy_User_Name, execution.CreatedOn_Date);
            }

            public string environmentName { get; }
            public string startTime { get; }
            public string endTime { get; }
            public string runTime { get; }
            public string relativeRunTime { get; }
            public string status { get; }
            public bool futureExecution { get; }
            public bool possiblyFrozenExecution { get; }
            public string createdBy { get; }
        }

        /// <summary>
        /// One log scope in client form, carrying the entries preloaded for it by
        /// CreateChildControls.
        /// </summary>
        private sealed class ScopedExecutionLogData
        {
            public ScopedExecutionLogData(Data.Tables.ScopedExecutionLogs logScope, IEnumerable<ScopedExecutionLogEntryData> entries)
            {
                this.seq = logScope.Scope_Sequence;
                // A missing parent maps to 0, the key under which LogTree looks for top-level
                // scopes.
                this.parentSeq = logScope.Parent_Scope_Sequence ?? 0;
                // Scope names are stored as bytes and decoded as UTF-8.
                this.name = System.Text.Encoding.UTF8.GetString(logScope.Scope_Name);
                this.start = WUtil.FormatUtcDateTime(logScope.Start_Date);
                this.end = WUtil.FormatUtcDateTime(logScope.End_Date);

                this.maxLevel = logScope.HighestLogEntry_Level;
                // Only Error and Warning levels get a class ("error" or "warn"); any other level,
                // or none, gives null.
                this.imgCssClass = this.GetCssClass(logScope.HighestLogEntry_Level);

                // Scopes with preloaded entries start expanded; those without start collapsed and
                // keep entries null.
                if (entries.Any())
                    this.entries = entries;
                else
                    this.initiallyCollapsed = true;

                // Top-level scopes always start expanded, even when they have no preloaded
                // entries.
                if (logScope.Parent_Scope_Sequence == null)
                    this.initiallyCollapsed = false;
            }

            public int seq { get; }
            public int parentSeq { get; }
            public string name { get; }
            public string start { get; }
            public string end { get; }
            public int? maxLevel { get; }
            public string imgCssClass { get; }
            public bool initiallyCollapsed { get; }
            public IEnumerable<ScopedExecutionLogEntryData> entries { get; }
            private string GetCssClass(int? m) => m == (int)MessageLevel.Error ? "error" : m == (int)MessageLevel.Warning ? "warn" : null;
        }

        private sealed class ScopedExecutionLogEntryData
        {
            public ScopedExecutionLogEntryData(Data.Tables.ScopedExecutionLogEntries entry)
            {
                this.scopeSeq = entry.Scope_Sequence;
                this.seq = entry.LogEntry_Sequence;
                this.level = entry.LogEntry_Level;
                this.text = System.Text.Encoding.UTF8.GetString(entry.LogEntry_Text);
                this.date = WUtil.FormatUtcDateTime(entry.LogEntry_Date, DateTimeFormat.DateTimePrecise);
                // Information maps to "info"; any other level uses its lowercased enum name, for
                // example Error gives "error".
                this.cssClass = this.GetCssClass((MessageLevel)entry.LogEntry_Level);
            }

            public int scopeSeq { get; }
            public int seq { get; }
            public int level { get; }
            public string text { get; }
            public string date { get; }
            public string cssClass { get; }
            private string GetCssClass(MessageLevel m) => m == MessageLevel.Information ? "info" : m.ToString().ToLower();
        }

        /// <summary>
        /// Holds the scope grouping and a root node with null data, whose children are the scopes
        /// filed under parent key 0.
        /// </summary>
        private sealed class LogTree
        {
            private ILookup<int, ScopedExecutionLogData> scopesByParent;
            public LogTreeNode root { get; }

            public LogTree(ILookup<int, ScopedExecutionLogData> scopesByParent)
            {
                this.scopesByParent = scopesByParent;
                this.root = this.BuildTreeNodeRecursive();
            }

            /// <summary>
            /// Each node's children are the scopes whose parentSeq equals its seq; because Select
            /// is deferred, child nodes are created only when children is enumerated, and again on
            /// each enumeration.
            /// </summary>
            private LogTreeNode BuildTreeNodeRecursive(ScopedExecutionLogData scope = null) =>
                new LogTreeNode(scope, this.scopesByParent[scope?.seq ?? 0].Select(this.BuildTreeNodeRecursive));
        }

        /// <summary>
        /// A tree node pairing one scope, or null at the root, with its child nodes.
        /// </summary>
        private sealed class LogTreeNode
        {
            public ScopedExecutionLogData data { get; }
            public IEnumerable<LogTreeNode> children { get; }

            public LogTreeNode(ScopedExecutionLogData data, IEnumerable<LogTreeNode> children)
            {
                this.data = data;
                this.children = children;
            }
        }
    }
}
