using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Diagnostics;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib;
using Privobex.Web;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal abstract class ExecutionDetailsPageBase : ExecutionPageBase
    {
        /// <summary>
        /// Adds the appropriate breadcrumb nav elements.
        /// </summary>
        public abstract void AddBreadcrumb();

        [YNQueryStringArgument(IsOptional = true)]
        public bool? NoAutoRedirect { get; set; }

        protected override async Task InitializeAsync()
        {
            // The base initialization runs first, which sets ExecutionId from the query string
            // before ExecutionInfo is first read below.
            await base.InitializeAsync();

            // Viewers of a running execution go to the live view; passing NoAutoRedirect=Y keeps
            // them on this page. A null value redirects the same as N.
            if (this.NoAutoRedirect != true && this.ExecutionInfo.RunStateCode == ExecutionRunState.Executing)
                this.Context.Response.RedirectAndCompleteRequest(ExecutionInProgressPage.BuildUrl(this.ExecutionId));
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
            public UnitTestData(int passed, int total)
            {
                this.passedUnitTests = passed;
                this.totalUnitTests = total;
            }

            public int passedUnitTests { get; }
            public int totalUnitTests { get; }

            public string status
            {
                get
                {
                    // Uses >= rather than ==, so zero tests (0 of 0) count as Succeeded.
                    if (this.passedUnitTests >= this.totalUnitTests)
                        return "Succeeded";
                    return "Failed";
                }
            }
        }

        public sealed class ScopedExecutionLogData
        {
            public ScopedExecutionLogData(ScopedExecutionLogs logScope, IEnumerable<ScopedExecutionLogEntryData> entries, ISet<int> forcedExpandScopes)
            {
                this.seq = logScope.Scope_Sequence;
                // Root scopes have no parent and are filed under 0, the key LogTree uses to find
                // the top level.
                this.parentSeq = logScope.Parent_Scope_Sequence ?? 0;
                this.name = UTF8Encoding.GetString(logScope.Scope_Name);
                this.start = logScope.Start_Date;
                // An open scope ends "now", so its shown duration grows on each render.
                this.end = logScope.End_Date ?? DateTime.UtcNow;
                this.maxLevel = logScope.HighestLogEntry_Level;
                this.imgCssClass = GetCssClass((MessageLevel?)logScope.HighestLogEntry_Level);

                // Scopes that have entries are sent with them and shown expanded. Scopes without
                // entries are collapsed unless their sequence is in forcedExpandScopes, and their
                // entries stay unset.
                if (entries.Any())
                    this.entries = entries;
                else
                    this.initiallyCollapsed = !forcedExpandScopes.Contains(logScope.Scope_Sequence);

                // Applied after the entries check so it overrides a collapse set there.
                if (logScope.Parent_Scope_Sequence == null)
                    this.initiallyCollapsed = false; // Don't show collapsed snippets for root scope
            }

            public int seq { get; set; }
            public int parentSeq { get; set; }
            public string name { get; set; }
            public DateTime start { get; set; }
            public DateTime end { get; set; }
            public int? maxLevel { get; set; }

            public string imgCssClass { get; set; }
            public bool initiallyCollapsed { get; set; }

            public IEnumerable<ScopedExecutionLogEntryData> entries { get; set; }

            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
            private string GetCssClass(MessageLevel? m)
            {
                // A null level, meaning the scope has no entries, falls through to "normal".
                if (m == MessageLevel.Error)
                    return "error";
                if (m == MessageLevel.Warning)
                    return "warn";
                
                return "normal";
            }
        }

        public sealed class ScopedExecutionLogEntryData
        {
            public ScopedExecutionLogEntryData(ScopedExecutionLogEntries entry)
            {
                this.scopeSeq = entry.Scope_Sequence;
                this.seq = entry.LogEntry_Sequence;
                this.level = entry.LogEntry_Level;
                this.text = UTF8Encoding.GetString(entry.LogEntry_Text);
                this.date = WUtil.FormatUtcDateTime(entry.LogEntry_Date);
                this.cssClass = GetCssClass((MessageLevel)entry.LogEntry_Level);
            }

            public int scopeSeq { get; set; }
            public int seq { get; set; }
            public int level { get; set; }
            public string text { get; set; }
            public string date { get; set; }
            public string cssClass { get; set; }

            private string GetCssClass(MessageLevel m)
            {
                // Every level except Information uses its lowercased enum name as the class;
                // Information becomes "info".
                if (m == MessageLevel.Information)
                    return "info";
                return m.ToString().ToLower();
            }
        }

        /// <summary>
        /// Builds the scope tree from a lookup of scopes keyed by parentSeq. The root node holds no
        /// data, and its children are the scopes filed under 0.
        /// </summary>
        public sealed class LogTree
        {
            private ILookup<int, ScopedExecutionLogData> scopesByParent;

            public LogTreeNode root { get; }

            public LogTree(ILookup<int, ScopedExecutionLogData> scopesByParent)
            {
                this.scopesByParent = scopesByParent;
                this.root = BuildTreeNodeRecursive();
            }

            /// <summary>
            /// Children are a deferred Select, so the subtree is rebuilt each time it is
            /// enumerated. A scope that lists itself as its own ancestor would recurse without end.
            /// </summary>
            private LogTreeNode BuildTreeNodeRecursive(ScopedExecutionLogData scope = null)
            {
                return new LogTreeNode(
                    scope,
                    this.scopesByParent[scope?.seq ?? 0].Select(BuildTreeNodeRecursive)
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
    }
}
