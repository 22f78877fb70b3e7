using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    /// <summary>
    /// Base of the execution details page: the redirect of a running execution to the live view,
    /// and the scope tree of its log.
    /// </summary>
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
            await base.InitializeAsync();

            // Viewers of a running execution go to the live view unless NoAutoRedirect=Y.
            if (this.NoAutoRedirect != true && this.ExecutionInfo?.RunStateCode == ExecutionRunState.Executing)
                this.Context.Response.RedirectAndCompleteRequest(ExecutionInProgressPage.BuildUrl(this.ExecutionId));
        }

        public sealed class ScopedExecutionLogData
        {
            public ScopedExecutionLogData(ScopedExecutionLogs logScope, IEnumerable<ScopedExecutionLogEntryData> entries, ISet<int> forcedExpandScopes)
            {
                this.seq = logScope.Scope_Sequence;
                // Root scopes are filed under 0, the key LogTree uses to find the top level.
                this.parentSeq = logScope.Parent_Scope_Sequence ?? 0;
                this.name = UTF8Encoding.GetString(logScope.Scope_Name);
                this.start = logScope.Start_Date;
                this.end = logScope.End_Date ?? DateTime.UtcNow;
                this.maxLevel = logScope.HighestLogEntry_Level;
                this.imgCssClass = GetCssClass((MessageLevel?)logScope.HighestLogEntry_Level);

                if (entries.Any())
                    this.entries = entries;
                else
                    this.initiallyCollapsed = !forcedExpandScopes.Contains(logScope.Scope_Sequence);

                if (logScope.Parent_Scope_Sequence == null)
                    this.initiallyCollapsed = false;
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

            private static string GetCssClass(MessageLevel? m)
            {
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
                this.cssClass = (MessageLevel)entry.LogEntry_Level == MessageLevel.Information ? "info" : ((MessageLevel)entry.LogEntry_Level).ToString().ToLower();
            }

            public int scopeSeq { get; set; }
            public int seq { get; set; }
            public int level { get; set; }
            public string text { get; set; }
            public string date { get; set; }
            public string cssClass { get; set; }
        }

        /// <summary>
        /// The scope tree from a lookup of scopes keyed by parentSeq; the root node holds no data.
        /// </summary>
        public sealed class LogTree
        {
            private readonly ILookup<int, ScopedExecutionLogData> scopesByParent;

            public LogTree(ILookup<int, ScopedExecutionLogData> scopesByParent)
            {
                this.scopesByParent = scopesByParent;
                this.root = this.BuildTreeNodeRecursive();
            }

            public LogTreeNode root { get; }

            private LogTreeNode BuildTreeNodeRecursive(ScopedExecutionLogData scope = null)
            {
                return new LogTreeNode(scope, this.scopesByParent[scope?.seq ?? 0].Select(s => this.BuildTreeNodeRecursive(s)));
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
