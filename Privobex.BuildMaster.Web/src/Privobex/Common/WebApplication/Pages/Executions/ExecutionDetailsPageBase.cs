/*
 * Supplies the data model for an execution details page, which a derived page turns into Knockout
 * input for the browser. Scope log rows become ScopedExecutionLogData objects, and LogTree nests
 * them under their parents through a lookup keyed by parent sequence. Each subclass supplies
 * GetKnockoutContainerInput and AddBreadcrumb. During initialization, a run that is still
 * executing sends the user to the in-progress page unless the query string opts out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.HttpArgs;

namespace Privobex.Common.WebApplication.Pages.Executions
{
    internal abstract class ExecutionDetailsPageBase : ExecutionPageBase
    {
        public abstract KnockoutContainerInput GetKnockoutContainerInput();
        public abstract void AddBreadcrumb();

        /// <summary>
        /// Its property names are in camelCase, matching the names the client script reads.
        /// </summary>
        public class KnockoutContainerInput
        {
            public ExecutionData execution { get; set; }

            public ExecutionDetailsPageBase.PackageSetExecutionData buildExecution { get; set; }

            public UnitTestData unitTest { get; set; }

            public LogTree logs { get; set; }

            public string getLogEntriesUrl { get; set; }

            public string testResultsUrl { get; set; }

            public string cancelUrl { get; set; }

            public int executionId { get; set; }

            public bool canViewDebugLogs { get; set; }

            public string changeStatusUrl { get; set; }

            public string downloadUrl { get; set; }

            public string viewTextUrl { get; set; }
        }

        public sealed class PackageSetExecutionData
        {
            public string plan { get; set; }
            public string planUrl { get; set; }
            public string pipelineBlockHtml { get; set; }
            public string stage { get; set; }
            public string releaseName { get; set; }
            public string packageNumber { get; set; }
            public string executionStartDate { get; set; }
        }

        public sealed class UnitTestData
        {
            /// <summary>
            /// The counts are stored as given, and status compares them directly: 7 of 10 gives
            /// "Failed", and 10 of 10 or 0 of 0 gives "Succeeded".
            /// </summary>
            public UnitTestData(int passed, int total)
            {
                this.passedUnitTests = passed;
                this.totalUnitTests = total;
            }

            public int passedUnitTests { get; }
            public int totalUnitTests { get; }
            public string status => this.passedUnitTests >= this.totalUnitTests ? "Succeeded" : "Failed";
        }

        public sealed class ScopedExecutionLogData
        {
            /// <summary>
            /// The constructor converts one scope row into display form, and it decides whether the
            /// client first shows the scope collapsed.
            /// </summary>
            public ScopedExecutionLogData(ScopedExecutionLogs logScope, System.Collections.Generic.IEnumerable<ScopedExecutionLogEntryData> entries, System.Collections.Generic.ISet<int> forcedExpandScopes)
            {
                this.seq = logScope.Scope_Sequence;
                // A top-level scope gets parentSeq 0, which is the same key LogTree uses to
                // collect root children.
                this.parentSeq = logScope.Parent_Scope_Sequence ?? 0;
                this.name = PrivobexLib.UTF8Encoding.GetString(logScope.Scope_Name);
                this.start = SharedSimplePage.FormatUtcDateTime(logScope.Start_Date);
                this.end = SharedSimplePage.FormatUtcDateTime(logScope.End_Date);
                this.maxLevel = logScope.HighestLogEntry_Level;
                this.imgCssClass = GetCssClass(logScope.HighestLogEntry_Level);

                // A scope that already has entries keeps initiallyCollapsed false. One without
                // entries starts collapsed unless its sequence is in forcedExpandScopes: for
                // example, scope 5 with no entries and a set of {5} stays expanded.
                if (entries.Any())
                    this.entries = entries;
                else
                    this.initiallyCollapsed = !forcedExpandScopes.Contains(logScope.Scope_Sequence);

                // This runs after the branch above, so a top-level scope is never collapsed,
                // whatever the set holds.
                if (logScope.Parent_Scope_Sequence == null)
                    this.initiallyCollapsed = false;
            }

            public int seq { get; set; }
            public int parentSeq { get; set; }
            public string name { get; set; }
            public string start { get; set; }
            public string end { get; set; }
            public int? maxLevel { get; set; }
            public string imgCssClass { get; set; }
            public bool initiallyCollapsed { get; set; }
            public System.Collections.Generic.IEnumerable<ScopedExecutionLogEntryData> entries { get; set; }

            /// <summary>
            /// Only the error and warning levels get a class; every other level, including null,
            /// gives null.
            /// </summary>
            private string GetCssClass(int? m)
            {
                if (m == (int)MessageLevel.Error)
                    return "error";
                if (m == (int)MessageLevel.Warning)
                    return "warn";

                return null;
            }
        }

        public sealed class ScopedExecutionLogEntryData
        {
            public ScopedExecutionLogEntryData(ScopedExecutionLogEntries entry)
            {
                this.scopeSeq = entry.Scope_Sequence;
                this.seq = entry.LogEntry_Sequence;
                this.level = entry.LogEntry_Level;
                this.text = System.Text.Encoding.UTF8.GetString(entry.LogEntry_Text);
                this.date = SharedSimplePage.FormatShortDateTime(entry.LogEntry_Date);
                this.cssClass = this.GetCssClass((MessageLevel)entry.LogEntry_Level);
            }

            public int scopeSeq { get; set; }
            public int seq { get; set; }
            public int level { get; set; }
            public string text { get; set; }
            public string date { get; set; }
            public string cssClass { get; set; }

            /// <summary>
            /// Information maps to "info"; any other level becomes its enum name in lower case, so
            /// Warning gives "warning".
            /// </summary>
            private string GetCssClass(MessageLevel m)
            {
                switch (m)
                {
                    case MessageLevel.Information:
                        return "info";
                    default:
                        return m.ToString().ToLower();
                }
            }
        }

        /// <summary>
        /// The constructor builds the tree from a lookup of scopes grouped by parentSeq, starting
        /// at key 0 for the top level.
        /// </summary>
        public sealed class LogTree
        {
            private System.Linq.ILookup<int, ScopedExecutionLogData> scopesByParent;

            public LogTreeNode root { get; }

            public LogTree(System.Linq.ILookup<int, ScopedExecutionLogData> scopesByParent)
            {
                this.scopesByParent = scopesByParent;
                this.root = this.PackageSetTreeNodeRecursive();
            }

            /// <summary>
            /// With no argument, this builds the root node: its data is null and its children are
            /// the scopes under key 0. Each child recurses with its own seq as the key, and a seq
            /// with no children gets an empty sequence from the lookup. Select is deferred, so
            /// child nodes are built when they are enumerated.
            /// </summary>
            private LogTreeNode PackageSetTreeNodeRecursive(ScopedExecutionLogData scope = null)
            {
                return new LogTreeNode(
                    scope,
                    this.scopesByParent[scope?.seq ?? 0].Select(s => this.PackageSetTreeNodeRecursive(s))
                );
            }
        }

        public sealed class LogTreeNode
        {
            public LogTreeNode(ScopedExecutionLogData data, IEnumerable<LogTreeNode> children)
            {
                this.data = data;
                this.children = children;
            }

            public ScopedExecutionLogData data { get; }
            public IEnumerable<LogTreeNode> children { get; }
        }

        /// <summary>
        /// This is optional; a missing value is treated like false, so the automatic redirect still
        /// happens.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        public bool? NoAutoRedirect { get; set; }

        protected override async System.Threading.Tasks.Task InitializeAsync()
        {
            await base.InitializeAsync();

            // The base initialization must finish first, because ExecutionInfo is read here. Only
            // true suppresses the redirect.
            if (this.NoAutoRedirect != true && this.ExecutionInfo.RunStateCode == ExecutionRunState.Executing)
            {
                this.Context.Response.RedirectAndCompleteRequest(ExecutionInProgressPage.BuildUrl(this.ExecutionId));
            }
        }
    }
}
