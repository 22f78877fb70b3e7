/*
 * Renders the details page for one execution and supplies its log to the browser. The execution
 * row is loaded once per request through a lazy value, and that same value drives the page's
 * application and environment scope and the redirect check in Initialize. Initialize sends
 * still-executing runs to the in-progress page unless the query string opts out. The nested types
 * are flat, lower-case data shapes for client-side use: run summary, unit-test counts, log scopes
 * and entries. The log scopes are assembled into a parent/child tree, and the GetLogEntries ajax
 * method returns one scope's entries on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [Tag("executions")]
    [Tag("deployments")]
    [CanonicalUrl("/executions/execution-details")]
    [SecuredTaskRequired(SecuredTask.ViewDeployments)]
    internal sealed class ExecutionDetailsPage : BuildMasterSimplePage, IScopedByApplication, IScopedByEnvironment, IApplicationPage
    {
        private const int MaxInlineLogCount = 100;

        /// <summary>
        /// Deferred so the database is hit at most once per page instance, and only after
        /// ExecutionId has been bound from the query string; the lambda reads ExecutionId when
        /// first evaluated, not at construction.
        /// </summary>
        private Lazy<Executions_Extended> getExecution;

        public ExecutionDetailsPage()
        {
            getExecution = new Lazy<Executions_Extended>(() => DB.Executions_GetExecution(this.ExecutionId));
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }

        [YNQueryStringArgument(IsOptional = true)]
        public bool? NoAutoRedirect { get; set; }

        /// <summary>
        /// These scope members yield null when the execution row is missing or has no application
        /// or environment.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getExecution.Value?.Application_Id;
        int? IScopedByEnvironment.EnvironmentId => this.getExecution.Value?.Environment_Id;
        PrimaryApplicationNavigationCategory? IApplicationPage.ApplicationNavigationCategory => null;
        /// <summary>
        /// Unlike the nullable scope above, this contract needs a plain int, so a missing execution
        /// or application maps to 0.
        /// </summary>
        int IApplicationPage.ApplicationId => this.getExecution.Value?.Application_Id ?? 0;

        /// <summary>
        /// Omitting noAutoRedirect leaves the argument null, so the resulting page still
        /// auto-redirects running executions.
        /// </summary>
        public static string BuildUrl(int executionId, bool? noAutoRedirect = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionDetailsPage>(
                Arg(nameof(ExecutionId), executionId),
                Arg(nameof(NoAutoRedirect), noAutoRedirect)
            );
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Only an explicit true suppresses the redirect; null or false both let an executing
            // run jump to the live progress page.
            if (this.NoAutoRedirect != true && this.getExecution.Value.ExecutionRunState_Code == ExecutionRunState.Executing)
            {
                this.Context.Response.RedirectAndCompleteRequest(
                    ExecutionInProgressPage.BuildUrl(this.getExecution.Value.Application_Id ?? 0, this.ExecutionId)
                );
            }
        }

        /// <summary>
        /// Picks the unit by magnitude: under a minute uses two significant digits (5.678 gives
        /// "5.7s", 42.3 gives "42s"); under an hour gives whole minutes plus the seconds component
        /// (125 s gives "2min 5s"); otherwise whole hours plus the minutes component (3725 s gives
        /// "1h 2min").
        /// </summary>
        private static string FormatTimeSpan(TimeSpan time)
        {
            var sec = time.TotalSeconds;
            if (sec < 60)
                return string.Format("{0:G2}s", sec);

            var minutes = time.TotalMinutes;
            if (minutes < 60)
                return string.Format("{0}min {1}s", (int)minutes, time.Seconds);

            return string.Format("{0}h {1}min", (int)time.TotalHours, time.Minutes);
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        private static async Task<object> GetLogEntries(int executionId, int scopeSequence)
        {
            var db = new DB.Context(false);
            var exec = await db.Executions_GetExecutionAsync(executionId);
            if (exec == null)
                throw new InvalidOperationException("Invalid execution ID.");

            // Privileges are checked here against the execution's own application and environment,
            // because the caller supplies only IDs.
            WebUserContext.ValidatePrivileges(SecuredTask.ViewDeployments, null, exec.Application_Id, exec.Environment_Id);
            // The DeployApplication check does not block the request; its result becomes the
            // indicator flag passed to the log query below.
            var isDeploy = WebUserContext.CanPerformTask(SecuredTask.DeployApplication, null, exec.Application_Id, exec.Environment_Id);

            // Returns only the entries of the requested scope, each reshaped into the same data
            // type the page uses for entries it loads up front.
            var entries = await db.Executions_GetLogEntriesAsync(executionId, scopeSequence, null, (YNIndicator)isDeploy);
            return entries.Select(e => new ScopedExecutionLogEntryData(e));
        }

        /// <summary>
        /// Summarises test results into counts; an empty list gives 0 of 0, and status then reports
        /// "Succeeded" because passed is not less than total.
        /// </summary>
        private sealed class UnitTestData
        {
            public UnitTestData(IList<BuildTestResults_Extended> testResults)
            {
                this.totalUnitTests = testResults.Count;
                this.passedUnitTests = testResults.Count(t => t.TestStatus_Code == TestStatusCodes.Passed);
            }

            public int passedUnitTests { get; }
            public int totalUnitTests { get; }

            public string status
            {
                get
                {
                    if (this.passedUnitTests >= this.totalUnitTests)
                        return "Succeeded";
                    else
                        return "Failed";
                }
            }
        }

        /// <summary>
        /// Preformatted run summary; every time-related string is computed against the current UTC
        /// time when the object is built.
        /// </summary>
        private sealed class ExecutionData
        {

            public ExecutionData(Executions_Extended execution)
            {
                this.environmentName = execution.Environment_Name;
                this.startTime = WUtil.FormatUtcDateTime(execution.Start_Date);
                this.endTime = WUtil.FormatUtcDateTime(execution.End_Date);
                // A run with no end date is measured up to now, so an unfinished run shows its
                // elapsed time so far.
                this.runTime = FormatTimeSpan((execution.End_Date ?? DateTime.UtcNow) - execution.Start_Date);
                this.relativeRunTime = AH.RelativeDate(execution.Start_Date, DateTime.UtcNow);
                this.status = GetConflatedStatus(execution.ExecutionRunState_Code, execution.ExecutionStatus_Code);

                // A pending run whose start time is more than a second after now is flagged as a
                // future execution.
                this.futureExecution = execution.ExecutionRunState_Code == ExecutionRunState.Pending && execution.Start_Date.Subtract(DateTime.UtcNow) > TimeSpan.FromSeconds(1);
                // Pending runs whose start time is more than 20 seconds in the past are marked as
                // possibly stuck, e.g. a run due at 10:00:00 and still pending at 10:00:21.
                this.possiblyFrozenExecution = execution.ExecutionRunState_Code == ExecutionRunState.Pending && execution.Start_Date.AddSeconds(20) < DateTime.UtcNow;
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

            /// <summary>
            /// Completed runs report their outcome status name; any other run state reports the
            /// run-state name itself, so a pending run shows its pending state rather than a
            /// result.
            /// </summary>
            private static string GetConflatedStatus(string runState, string status)
            {
                if (runState == ExecutionRunState.Completed)
                    return DataDomain<Privobex.BuildMaster.Data.Domains.ExecutionStatus>.GetName(status);
                else
                    return DataDomain<ExecutionRunState>.GetName(runState);
            }
        }

        /// <summary>
        /// One log scope shaped for the client; sequences link it to its parent, and the highest
        /// entry level drives its icon class.
        /// </summary>
        private sealed class ScopedExecutionLogData
        {
            public ScopedExecutionLogData(ScopedExecutionLogs logScope, IEnumerable<ScopedExecutionLogEntryData> entries)
            {
                this.seq = logScope.Scope_Sequence;
                // Top-level scopes get parent 0, which is the key LogTree uses to find root
                // children.
                this.parentSeq = logScope.Parent_Scope_Sequence ?? 0;
                this.name = PrivobexLib.UTF8Encoding.GetString(logScope.Scope_Name);
                this.start = WUtil.FormatUtcDateTime(logScope.Start_Date);
                this.end = WUtil.FormatUtcDateTime(logScope.End_Date);
                this.maxLevel = logScope.HighestLogEntry_Level;
                var mood = logScope.HighestLogEntry_Level;
                this.imgCssClass = GetCssClass(mood);
                // When no entries are supplied, entries stays null and the scope starts collapsed.
                if (entries.Any())
                    this.entries = entries;
                else
                    this.initiallyCollapsed = true;

                // Top-level scopes are always shown expanded, even when they have no entries.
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

            /// <summary>
            /// Only the Error and Warning levels get an icon class; any other level, or no entries
            /// at all (null), gets none.
            /// </summary>
            private string GetCssClass(int? m)
            {
                if (m == (int)MessageLevel.Error)
                    return "error";
                else if (m == (int)MessageLevel.Warning)
                    return "warn";
                else
                    return null;
            }
        }

        private sealed class ScopedExecutionLogEntryData
        {
            public ScopedExecutionLogEntryData(ScopedExecutionLogEntries entry)
            {
                this.scopeSeq = entry.Scope_Sequence;
                this.seq = entry.LogEntry_Sequence;
                this.level = entry.LogEntry_Level;
                this.text = Encoding.UTF8.GetString(entry.LogEntry_Text);
                this.date = WUtil.FormatUtcDateTime(entry.LogEntry_Date, DateTimeFormat.TimeOnly);
                this.cssClass = GetCssClass(entry.LogEntry_Level);
            }

            public int scopeSeq { get; }
            public int seq { get; }
            public int level { get; }
            public string text { get; }
            public string date { get; }
            public string cssClass { get; }

            /// <summary>
            /// Information is shortened to "info"; any other level uses its lower-cased enum name,
            /// so Warning becomes "warning".
            /// </summary>
            private string GetCssClass(int m)
            {
                if (m == (int)MessageLevel.Information)
                    return "info";
                return ((MessageLevel)m).ToString().ToLower();
            }
        }

        /// <summary>
        /// Builds a tree of scopes from a lookup keyed by parent sequence; the root node carries no
        /// scope data and its children are the scopes filed under key 0.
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

            private LogTreeNode BuildTreeNodeRecursive(ScopedExecutionLogData scope = null)
            {
                // Children are a deferred LINQ projection, so each subtree is built only when
                // enumerated and rebuilt on every enumeration.
                return new LogTreeNode(
                    scope,
                    this.scopesByParent[scope?.seq ?? 0].Select(this.BuildTreeNodeRecursive)
                );
            }
        }

        /// <summary>
        /// A tree node pairing a scope (null for the root) with its child nodes.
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
