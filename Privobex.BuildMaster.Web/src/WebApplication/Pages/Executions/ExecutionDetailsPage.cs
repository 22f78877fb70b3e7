/*
 * Builds the detail page for one execution, plus a JSON endpoint that returns the log entries of a
 * single scope. When the page renders, it first throws a 404 if the execution cannot be loaded. It
 * then adds a banner that fits the execution mode, a details table with tabs for related
 * executions, a tree of log scopes, and action buttons. A pending execution whose start is more
 * than a second from now stops after the details and shows a cancel notice instead. Scopes with
 * warnings, and every ancestor of such a scope, are preloaded and forced open. Other scopes are
 * left for the page script to fetch through GetLogEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using A = Privobex.Web.Controls.SimpleHtml.A;
using Privobex.Extensibility.RaftRepositories;
using static Privobex.PrivobexLib.Util;
using Privobex.Web.Handlers;
using Tables = Privobex.BuildMaster.Data.Tables;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatus;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    /// <summary>
    /// Shows one execution to users who hold ViewExecutions. ApplicationId and EnvironmentId come
    /// from the loaded execution, so the interfaces can scope the check to that application and
    /// environment.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewExecutions)]
    [CanonicalUrl("/executions/execution-details")]
    internal sealed class ExecutionDetailsPage : ExecutionDetailsPageBase, ISecuredByApplication, ISecuredByEnvironment
    {
        /// <summary>
        /// GetRelatedTabs passes true for noAutoRedirect when it links to sibling executions.
        /// </summary>
        public static string BuildUrl(int executionId, bool? noAutoRedirect = null) => 
            HttpArgumentProvider.BuildUrl<ExecutionDetailsPage>(
                Arg("ExecutionId", executionId),
                Arg("NoAutoRedirect", noAutoRedirect)
            );

        /// <summary>
        /// Null until ExecutionInfo is loaded, and null when the execution has no application.
        /// </summary>
        public int? ApplicationId => this.ExecutionInfo?.ApplicationId;
        /// <summary>
        /// This page reports no navigation category.
        /// </summary>
        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => null;
        public int? EnvironmentId => this.ExecutionInfo?.EnvironmentId;

        /// <summary>
        /// CreateChildControls treats a null result here as an unknown execution ID.
        /// </summary>
        public override BuildMasterExecutionInfo GetExecutionInfo() => 
            BuildMasterExecutionInfo.Create(DB.Executions_GetExecution(this.ExecutionId), new DB.Context(false));
        /// <summary>
        /// Loads only the record that matches the execution mode and chooses one banner from it.
        /// Pipeline stage-target and pipeline stage executions share one branch, which also
        /// replaces the page title. If no branch applies, no banner is added.
        /// </summary>
        public override void AddBreadcrumb()
        {
            // Each of these four queries runs only when ModeCode matches, so at most one of the
            // variables is non-null.
            Tables.PipelineStageTargetExecutions_Extended build = (this.ExecutionInfo.ModeCode == ExecutionMode.PipelineStageTarget) ? DB.Builds_GetPipelineStageTargetExecution(this.ExecutionId) : null;
            Tables.DatabaseChangeScriptExecutions_Extended dcs = (this.ExecutionInfo.ModeCode == ExecutionMode.DatabaseChangeScript) ? DB.DatabaseChangeScripts_GetExecution(this.ExecutionId) : null;
            Tables.ManualExecutions_Extended manual = (this.ExecutionInfo.ModeCode == ExecutionMode.Manual) ? DB.Executions_GetManualExecution(this.ExecutionId) : null;
            Tables.PipelineStageDeploymentExecutions_Extended release = (this.ExecutionInfo.ModeCode == ExecutionMode.PipelineStage) ? DB.Executions_GetPipelineStageDeploymentExecution(this.ExecutionId) : null;
            // Stage executions may lack an application on ExecutionInfo, so the id falls back to
            // the one on the stage record.
            int? applicationId = this.ExecutionInfo.ApplicationId ?? release?.Application_Id;
            if (build != null || release != null)
            {
                var application = Privobex.BuildMaster.ApplicationCache.GetApplication(applicationId);
                // For example, build 42 gives "Build 42", whichever of the two records is present.
                var buildString = "Build " + (build?.Build_Number ?? release?.Build_Number);
                // When a release is attached, its name wraps the build string. For example, "2.1
                // (Build 42)".
                if (((build?.Release_Id ?? release?.Release_Id) != null))
                    buildString = (build?.Release_Name ?? release?.Release_Name) + " (" + buildString + ")";

                // Starts as the stage name. For a target execution, it may gain a target
                // description below.
                var deployment = build?.PipelineStage_Name ?? release?.PipelineStage_Name;
                ApplicationNavigationBanner banner;
                if (build != null)
                {
                    // TryDescribeTarget may return null, for instance when the pipeline cannot be
                    // read. In that case the plain stage name is kept.
                    if (build.PipelineStageTarget_Index != null)
                    {
                        var pipeline = new BuildModel(build.Build_Id, null).Pipeline;
                        string targetDescription = pipeline?.TryDescribeTarget(build.PipelineStage_Name, build.PipelineStageTarget_Index.Value);
                        if (targetDescription != null)
                            deployment = deployment + " (" + targetDescription + ")";
                    }

                    // this.Title still holds the PageTitle set in CreateChildControls, because the
                    // title is only replaced after the banner is built.
                    banner = new ApplicationNavigationBanner(build.Application_Id, this.Title, build);
                }
                else
                {
                    // Reached only for stage executions, where release is non-null.
                    banner = new ApplicationNavigationBanner(release.Application_Id.Value, this.Title, release);
                }

                // For example, "MyApp 2.1 (Build 42) to Integration (target)".
                this.Title = application.Application_Name + " " + buildString + " to " + deployment;
                this.MainContent.Add(banner);
            }
            else if (dcs != null)
            {
                // Database change script executions are labelled by their execution number.
                this.MainContent.Add(new ApplicationNavigationBanner(dcs.Application_Id, "Execution #" + dcs.Execution_Id, dcs));
            }
            else if (manual != null)
            {
                // Manual executions get a plain breadcrumb rather than an application banner.
                this.MainContent.Add(new BreadcrumbBanner(manual));
            }
            else if (applicationId != null)
            {
                // Any other execution tied to an application is labelled by its creation time.
                this.MainContent.Add(
                    new ApplicationNavigationBanner(
                        applicationId.Value,
                        WUtil.FormatUtcDateTime(this.ExecutionInfo.CreatedOnDate, DateTimeFormat.AbsoluteDateTime)
                    )
                );
            }
        }

        /// <summary>
        /// Order matters here. Missing data throws first. The title is set before AddBreadcrumb so
        /// it can be overridden. The details container is always shown. The pending check may
        /// return before the log tree and buttons are built.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (this.ExecutionInfo == null)
                throw new HttpException(404, $"Execution ID #{this.ExecutionId} was not found.");

            // The default title; AddBreadcrumb replaces it for build and stage executions.
            this.Title = this.ExecutionInfo.PageTitle;
            this.AddBreadcrumb();

            var ctr = this.GetContentContainer();
            this.MainContent.Add(ctr);

            // Without debug rights, the log queries filter out debug entries. This notice explains
            // why some groups may look empty.
            if (!this.ExecutionInfo.CanViewDebugLogs)
            {
                ctr.Controls.Add(
                    InfoBox.Info(
                        new P("Your account is not authorized to view debug logs in this context, therefore certain groups' log entries may appear empty.")
                    )
                );
            }

            // Duration() is absolute, so a pending execution more than one second past its start
            // date also takes this branch. Within one second either way, the log tree renders as
            // normal.
            if(this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending)
            {
                var startDate = this.ExecutionInfo.StartDate;
                var timeLeft = startDate.Subtract(DateTime.UtcNow);
                if ((timeLeft).Duration() > TimeSpan.FromSeconds(1))
                {
                    // it hasn't executed yet, so show 
                    ctr.Controls.Add(
                        InfoBox.Info(
                            new P("This execution is scheduled to to occur in the future."),
                            new ActionButtonContainer(
                                new ButtonLink(Ajax.GetUrl(new Func<HttpContext, Task>(ExecutionInProgressPage.CancelExecution)) + "?executionId=" + this.ExecutionId, "Cancel Scheduled Execution")
                            ) { Visible = this.ExecutionInfo.CanCancel }
                        )
                    );

                    // Returning here leaves out the log tree, the log script and the action
                    // buttons.
                    return;
                }
            }

            // CreateLogTree returns null when the execution has no parentless scope. In that case
            // html is null, and neither the script nor the list is added.
            var logTree = this.CreateLogTree();
            // Each child of the tree's root becomes one Li, rendered recursively.
            var html = logTree?.root.children.Select(RenderLogTree).ToArray();

            // The init script goes into the first top-level item only, so it runs once. It
            // receives the execution id and the URL of the GetLogEntries getter.
            var firstScope = html?.FirstOrDefault();
            firstScope?.Controls.AddAt(0, new JavascriptBlock("BmOtterScriptExecutionDetailsPage.Init(" + JavaScript.ToJson(new { executionId = this.ExecutionId, dataGetter = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, int, object>(GetLogEntries)) }) + ");"));

            if (html != null)
            {
                ctr.Controls.Add(new Ul(html) { Class = "execution-details-list" });
            }
            
            // The status button shows only to users allowed to edit execution status. Both log
            // links ask for Debug-level output; the true flag separates the download from the
            // in-browser view.
            ctr.Controls.Add(
                new ActionButtonContainer(
                    new OpenModalButtonLink(EditExecutionStatusPage.BuildUrl(this.ExecutionId), "Set Execution Status")
                        {
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditExecutionStatus),
                            Class = "button solid grey"
                        },
                    new ButtonLink(ExecutionLogHandler.BuildUrl(this.ExecutionId, MessageLevel.Debug, false), "View Log Text") { Target = "_blank", Class = "button solid blue" },
                    new ButtonLink(ExecutionLogHandler.BuildUrl(this.ExecutionId, MessageLevel.Debug, true), "Download Full Log") { Class = "button solid blue" }
                )
            );
        }

        /// <summary>
        /// A browser-callable method. It runs its own privilege check below, against the
        /// execution's application and environment, because the caller only supplies ids.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        private static async Task<object> GetLogEntries(int executionId, int scopeSequence)
        {
            // An unknown id throws before any privilege check, so no entries are read for it.
            var execution = await new DB.Context(false).Executions_GetExecutionAsync(executionId);
            if(execution == null)
                throw new InvalidOperationException("Invalid execution ID.");

            WebUserContext.ValidatePrivileges(
                BuildMasterSecuredTask.ViewExecutions,
                applicationId: execution.Application_Id,
                environmentId: execution.Environment_Id
            );
            
            // Controls whether debug-level entries are included. It is decided per call, not taken
            // from the page that issued the request.
            var canViewDebugLogs = WebUserContext.CanPerformTask(
                BuildMasterSecuredTask.ViewDebugLogs,
                applicationId: execution.Application_Id,
                environmentId: execution.Environment_Id
            );

            // Returns the entries of one scope only. The page script asks for each scope it needs
            // with its own call.
            var entries = await new DB.Context(false).Executions_GetLogEntriesAsync(executionId, scopeSequence, canViewDebugLogs: canViewDebugLogs);

            return entries
                .Select(e => new ScopedExecutionLogEntryData(e));
        }

        /// <summary>
        /// Builds the scope tree from every log scope of the execution. The root scope gets its
        /// full entries. Every other scope gets only its preloaded warning-level entries, unless it
        /// is an ancestor of a scope with warnings; such ancestors get their full entries and are
        /// marked as forced open.
        /// </summary>
        private ExecutionDetailsPageBase.LogTree CreateLogTree()
        {
            ILookup<int, ScopedExecutionLogEntryData> warningLogsByScope;
            ISet<int> forcedExpandedScopes = new HashSet<int>();
            List<Tables.ScopedExecutionLogs> logScopes;

            using (var context = new DB.Context())
            {
                logScopes = context.Executions_GetExecutionLogScopes(this.ExecutionId).ToList();

                // The root is the parentless scope with the lowest sequence number.
                var rootScope = logScopes.OrderBy(s => s.Scope_Sequence).FirstOrDefault(s => null == s.Parent_Scope_Sequence);
                if (rootScope == null)
                    return null;

                var entries = context.Executions_GetLogEntries(this.ExecutionId, rootScope.Scope_Sequence, canViewDebugLogs: this.ExecutionInfo.CanViewDebugLogs).ToList();
                // An empty-named root with no entries of its own is swapped for its single child,
                // but only if that child is also unnamed.
                if ((rootScope.Scope_Name?.Length ?? 0) == 0 && entries.Count == 0)
                {
                    // If the root has no name and no entries, then the actual root must be the only child.  This is a
                    // hack to avoid getting the "Execution" node name in the root node.
                    var actualRootScope = logScopes.SingleOrDefault(s => s.Parent_Scope_Sequence == rootScope.Scope_Sequence);
                    if (actualRootScope != null && (actualRootScope.Scope_Name?.Length ?? 0) == 0)
                    {
                        // The old root is dropped and the child made parentless, so that grouping
                        // by parent places the child at the top.
                        logScopes.Remove(rootScope);
                        actualRootScope.Parent_Scope_Sequence = null;
                        rootScope = actualRootScope;
                        entries = context.Executions_GetLogEntries(this.ExecutionId, actualRootScope.Scope_Sequence, canViewDebugLogs: this.ExecutionInfo.CanViewDebugLogs).ToList();
                    }
                }

                // Adds warning-level entries from every scope except the root. The root's full
                // list is already loaded, and including it again would duplicate entries.
                entries.AddRange(context.Executions_GetLogEntries(this.ExecutionId, highestLevel: (int)MessageLevel.Warning, canViewDebugLogs: this.ExecutionInfo.CanViewDebugLogs).Where(e => e.Scope_Sequence != rootScope.Scope_Sequence));
                
                // The root is always expanded, and adding it here stops the ancestor walk from
                // reloading its entries.
                forcedExpandedScopes.Add(rootScope.Scope_Sequence);

                foreach (var scope in logScopes)
                {
                    // The walk starts at the parent, so the warning scope itself keeps only its
                    // preloaded entries. With scopes 1 (root), 2 and 3, where 3 has a warning,
                    // scope 2 is reloaded in full and marked. Scope 1 is only marked, and it
                    // already is.
                    var currentId = scope.Parent_Scope_Sequence;
                    if (scope.HighestLogEntry_Level >= (int)MessageLevel.Warning)
                    {
                        while (currentId != null)
                        {
                            var current = logScopes.First(s => s.Scope_Sequence == currentId);
                            // Only non-root ancestors load their full entries here, because the
                            // root's entries are already in the list. An ancestor shared by
                            // several warning scopes is fetched only once, and its preloaded
                            // warnings are replaced by the full list.
                            if (current.Parent_Scope_Sequence != null && !forcedExpandedScopes.Contains(currentId.Value))
                            {
                                entries.RemoveAll(e => e.Scope_Sequence == currentId);
                                entries.AddRange(context.Executions_GetLogEntries(this.ExecutionId, currentId, canViewDebugLogs: this.ExecutionInfo.CanViewDebugLogs));
                            }

                            forcedExpandedScopes.Add(currentId.Value);
                            // Ends after the root, whose parent is null.
                            currentId = current.Parent_Scope_Sequence;
                        }
                    }
                }

                // Grouped by scope sequence. A scope with no entries gets an empty sequence from
                // the lookup, not an error.
                warningLogsByScope = entries.Select(e => new ScopedExecutionLogEntryData(e)).ToLookup(e => e.scopeSeq);
            }

            // Scopes are grouped by parent sequence. The set of forced-open scopes is passed along
            // with each one.
            return new ExecutionDetailsPageBase.LogTree(logScopes.Select(s => new ScopedExecutionLogData(s, warningLogsByScope[s.Scope_Sequence], forcedExpandedScopes)).ToLookup(s => s.parentSeq));
        }
        /// <summary>
        /// Renders a node and, recursively, its children. Each item has a header with name and
        /// duration, an entries container, and a nested list of children.
        /// </summary>
        private static Li RenderLogTree(LogTreeNode node)
        {
            // Entries are null for scopes that were not preloaded. These get an empty container
            // for the page script to fill.
            object getEntries()
            {
                if (node.data.entries != null)
                {
                    return new Div(
                        new Pre(
                            node.data.entries.SelectMany(
                                e => new Element[] {
                                    new Span(e.text) {
                                        // IDs combine scope and entry sequence, such as "S4.17"
                                        // for entry 17 in scope 4.
                                        Class = e.cssClass,
                                        ID = $"S{e.scopeSeq}.{e.seq}"
                                    },
                                    new Element("br"),
                                }
                            )
                        )
                    ) {
                        Class = "log-entry-container",
                    };
                }

                // The empty literal keeps the template container present even with no entries.
                return new LiteralHtml(string.Empty);
            }

            // An unnamed node is shown as "Execution Logs". The duration is the node's end minus
            // its start.
            var result = new Li(
                new H1(
                    new Span(AH.CoalesceString(node.data.name, "Execution Logs")) { Class = node.data.imgCssClass },
                    new Span(ExecutionPageBase.FormatTimeSpan(node.data.end - node.data.start)) { Class = "duration " + node.data.imgCssClass }
                )
                {
                    Class = "expandable"
                },
                new Div(getEntries()) { Class = "template-container" },
                new Div(
                    new Ul(node.children.Select(RenderLogTree))
                )
            ) {
                // The same sequence is written both to the ID (for example "S4") and to
                // data-scopeseq.
                ID = "S" + node.data.seq,
                Class = node.data.initiallyCollapsed ? "collapsed" : null
            };

            result.Attributes.Add("data-scopeseq", node.data.seq.ToString());

            return result;
        }

        /// <summary>
        /// Builds the tabs of related executions and a table of rows that are present. Optional
        /// fields add a row only when set. The start row is always shown, and the status row is
        /// added only for known run states and status codes.
        /// </summary>
        private ContentContainer GetContentContainer()
        {
            var results = DB.BuildTestResults_GetTestResults(this.ExecutionId);

            var table = new Privobex.Web.Controls.StyledTable();

            if (!string.IsNullOrEmpty(this.ExecutionInfo.EnvironmentName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Environment:", this.ExecutionInfo.EnvironmentName));
            if (!string.IsNullOrEmpty(this.ExecutionInfo.ServerName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Server:", !string.IsNullOrEmpty(this.ExecutionInfo.ServerUrl) ? (object)new A(this.ExecutionInfo.ServerUrl, this.ExecutionInfo.ServerName) : this.ExecutionInfo.ServerName));

            // If the plan id cannot be parsed, plan keeps its default value and the name is shown
            // as plain text.
            RaftItemLoadResults plan = default(RaftItemLoadResults);

            if (!string.IsNullOrEmpty(this.ExecutionInfo.PlanName))
            {
                var id = RaftItemId.TryParse(RaftItemType.Plan, this.ExecutionInfo.ApplicationId, this.ExecutionInfo.PlanName);
                if (id != null) plan = RaftItems.GetItem(id);
                // A plan missing from the repository is shown by name, without a link.
                if (!plan.Exists)
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Plan:", this.ExecutionInfo.PlanName));
                else
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Plan:", new PlanHyperlink(plan)));

            }
            // Shows the pipeline link with the stage name in italics. Nothing is shown when the
            // pipeline id cannot be parsed.
            if (this.ExecutionInfo.PipelineName != null)
            {
                var id = RaftItemId.TryParse(RaftItemType.Pipeline, this.ExecutionInfo.ApplicationId, this.ExecutionInfo.PipelineName);
                if (id != null)
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Pipeline:", new StyledTableCell(new PipelineHyperlink(id), new LiteralHtml(" (<i>"), this.ExecutionInfo.PipelineStageName, new LiteralHtml("</i>)"))));
            }

            if (!string.IsNullOrEmpty(this.ExecutionInfo.RepositoryMonitorName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Repository Monitor:", this.ExecutionInfo.RepositoryMonitorName));
            if (!string.IsNullOrEmpty(this.ExecutionInfo.WebhookName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Webhook:", this.ExecutionInfo.WebhookName));
            if (!string.IsNullOrEmpty(this.ExecutionInfo.CreatedByUserName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Created:", WUtil.FormatFriendlyUserActionTime(this.ExecutionInfo.CreatedByUserName, this.ExecutionInfo.CreatedOnDate)));

            // Uses the same one-second rule as CreateChildControls, so the label and the early
            // return agree.
            var pending = (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending)
                ? this.ExecutionInfo.StartDate.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(1)
                : false;

            // Labels a future start "Will start:". The elapsed time counts up to now and is shown
            // only while the execution is running, meaning it has no end date and is not pending.
            table.Rows.Add(
                new Privobex.Web.Controls.StyledTableRow(
                    pending ? "Will start:" : "Start date:",
                    new Privobex.Web.Controls.StyledTableCell(
                        WUtil.FormatUtcDateTime(this.ExecutionInfo.StartDate, DateTimeFormat.Default),
                        new Span("(", FormatTimeSpan(((this.ExecutionInfo.EndDate ?? DateTime.UtcNow) - this.ExecutionInfo.StartDate)), " elapsed)")
                        {
                            Visible = (this.ExecutionInfo.EndDate == null && !pending)
                        }
                    )
                )
            );

            if (!string.IsNullOrEmpty(this.ExecutionInfo.CanceledByUserName))
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Canceled:", WUtil.FormatFriendlyUserActionTime(this.ExecutionInfo.CanceledByUserName, this.ExecutionInfo.CanceledOnDate)));
            // A finished execution shows its end time and total duration, and the elapsed span
            // above is hidden.
            if (this.ExecutionInfo.EndDate != null)
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Completed date:", new Privobex.Web.Controls.StyledTableCell(WUtil.FormatUtcDateTime(this.ExecutionInfo.EndDate, DateTimeFormat.Default), " (", FormatTimeSpan(((this.ExecutionInfo.EndDate ?? DateTime.UtcNow) - this.ExecutionInfo.StartDate)), ")")));

            // No row when drift was never checked; a row only when the value is known.
            if (this.ExecutionInfo.DriftDetected.HasValue)
            {
                table.Rows.Add(
                    new Privobex.Web.Controls.StyledTableRow(
                        "Drift:",
                        this.ExecutionInfo.DriftDetected.Value
                            ? InfoBlock.Drifted("Drift was detected for this execution")
                            : InfoBlock.Success("No drift was detected during this execution")
                    )
                );
            }

            // A completed execution with a status other than these three gets no status row.
            if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Completed)
            {
                if (this.ExecutionInfo.StatusCode == ExecutionStatus.Normal)
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Status:", InfoBlock.Success("Succeeded")));
                else if (this.ExecutionInfo.StatusCode == ExecutionStatus.Error)
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Status:", InfoBlock.Error("Failed")));
                else if (this.ExecutionInfo.StatusCode == ExecutionStatus.Warning)
                    table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Status:", InfoBlock.Warning("Succeeded with warnings")));
            }
            else if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending)
            {
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Status:", InfoBlock.Pending("Pending")));
            }
            else if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Executing)
            {
                table.Rows.Add(new Privobex.Web.Controls.StyledTableRow("Status:", InfoBlock.Executing("Executing")));
            }

            // With 8 of 10 tests passed, the label reads "8 passed (out of 10)" and the block is
            // Failed. It is Success only when all tests passed.
            if (results != null && results.Count > 0)
            {
                var passed = results.Count(t => t.TestStatus_Code == TestStatusCodes.Passed);
                table.Rows.Add(
                    new Privobex.Web.Controls.StyledTableRow(
                        "Unit Test Results:",
                        new InfoBlock(new A(TestResultsPage.BuildUrl(this.ExecutionId), string.Format("{0} passed (out of {1})", passed, results.Count))) { BlockType = (results.Count == passed) ? InfoBlockType.Success : InfoBlockType.Failed, Solid = false }
                    )
                );
            }

            // The related tabs sit above the details table.
            return new ContentContainer(
                this.GetRelatedTabs(),
                new TitledContainer("Execution Details", table)
            );
        }
        /// <summary>
        /// Returns empty markup when only this execution is returned. Otherwise it returns one tab
        /// per related execution.
        /// </summary>
        private object GetRelatedTabs()
        {
            var relations = DB.Executions_GetExecutionAndRelated(this.ExecutionId);
            if (relations.Count < 2)
                return new LiteralHtml();
            else
            {
                // Sorting descending on a boolean puts the stage executions first, then targets by
                // id. Targets are numbered from one, for example index 0 with plan Deploy gives
                // "Target: 1. Deploy". The tab for this execution is the selected one.
                return new UnderlinedTabs(from r in relations.OrderByDescending(r => r.ExecutionMode_Code == ExecutionMode.PipelineStage).ThenBy(r => r.Execution_Id)
                                          select new Tab(r.ExecutionMode_Code == ExecutionMode.PipelineStage ? "Stage: " + r.PipelineStage_Name : string.Format("Target: {0}. {1}", r.PipelineStageTarget_Index + 1, r.Plan_Name), BuildUrl(r.Execution_Id, true), (r.Execution_Id == this.ExecutionId)));
            }
        }
    }
}
