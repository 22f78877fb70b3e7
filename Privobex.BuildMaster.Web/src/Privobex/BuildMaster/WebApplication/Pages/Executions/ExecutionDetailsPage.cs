/*
 * Builds the details page for one execution: a summary table, a collapsible tree of log scopes and
 * a row of action buttons. Legacy executions are redirected before base initialization, and an
 * execution that cannot be found produces a 404 when child controls are created.
 * CreateChildControls drives rendering: AddBreadcrumb picks a banner by execution mode,
 * GetContentContainer builds the summary, CreateLogTree loads scopes and entries inside one
 * database context, and RenderLogTree turns each tree node into nested list items recursively. The
 * client script is given a URL for GetLogEntries, an Ajax method that checks privileges again and
 * returns the entries of one scope on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.WebApplication.Pages.Executions
{
    /// <summary>
    /// The page is tied to the LogStreaming task by attribute, and its application and environment
    /// scope are taken from the execution it shows.
    /// </summary>
    [CanonicalUrl("/executions/execution-details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.LogStreaming)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class ExecutionDetailsPage : ExecutionDetailsPageBase, IScopedByApplication, IScopedByEnvironment, IApplicationPage
    {
        /// <summary>
        /// The NoAutoRedirect argument is nullable, so callers that only know the execution ID can
        /// omit it.
        /// </summary>
        public static string BuildUrl(int executionId, bool? noAutoRedirect = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionDetailsPage>(
                Arg("ExecutionId", executionId),
                Arg("NoAutoRedirect", noAutoRedirect)
            );
        }

        /// <summary>
        /// Each of these is null while ExecutionInfo is null, so the scoping interfaces can be read
        /// before the execution is known to exist.
        /// </summary>
        public int? ApplicationId => this.ExecutionInfo?.ApplicationId;
        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => null;
        public int? EnvironmentId => this.ExecutionInfo?.EnvironmentId;
        /// <summary>
        /// The explicit IApplicationPage member maps a missing application to 0 because that
        /// interface needs a non-nullable ID.
        /// </summary>
        int IApplicationPage.ApplicationId => this.ApplicationId ?? 0;

        /// <summary>
        /// The legacy check runs before the base initialization, and the early return skips that
        /// initialization entirely once the redirect has been issued.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            // The null-conditional keeps a missing execution from throwing here; that case becomes
            // a 404 in CreateChildControls.
            if (this.ExecutionInfo?.Legacy == true)
            {
                this.Context.Response.RedirectAndCompleteRequest(LegacyExecutionDetailsPage.BuildUrl(this.ExecutionId));
                return;
            }

            await base.InitializeAsync();
        }

        /// <summary>
        /// The side-by-side stylesheet is added after the base resources, on top of whatever the
        /// base page already includes.
        /// </summary>
        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }
        /// <summary>
        /// Wraps the raw execution row from Executions_GetExecution in the combined info object
        /// that the rest of the page reads.
        /// </summary>
        public override ICombinedExecutionPageInfo GetExecutionInfo() => BuildMasterExecutionInfo.Create(DB.Executions_GetExecution(this.ExecutionId), new DB.Context(false));

        /// <summary>
        /// Each mode-specific query runs only when the execution mode matches, so at most one of
        /// the three results is non-null and the if/else chain picks the banner for that mode.
        /// </summary>
        public override void AddBreadcrumb()
        {
            var buildExec = this.ExecutionInfo.ModeCode == ExecutionMode.Build ? DB.Builds_GetExecution(this.ExecutionId) : null;
            var dsExec = this.ExecutionInfo.ModeCode == ExecutionMode.DatabaseChangeScript ? DB.DatabaseChangeScripts_GetExecution(this.ExecutionId) : null;
            var manualExec = this.ExecutionInfo.ModeCode == ExecutionMode.Manual ? DB.Executions_GetManualExecution(this.ExecutionId) : null;

            if (buildExec != null)
            {
                // Build banners are labelled with the creation time, while change-script banners
                // below use "Execution #" plus the ID.
                this.MainContent.Add(new ApplicationNavigationBanner(buildExec.Application_Id, WUtil.FormatUtcDateTime(buildExec.CreatedOn_Date, DateTimeFormat.DateTime), buildExec));
            }
            else if (dsExec != null)
            {
                this.MainContent.Add(new ApplicationNavigationBanner(dsExec.Application_Id, "Execution #" + dsExec.Execution_Id, dsExec));
            }
            else if (manualExec != null)
            {
                this.MainContent.Add(new BreadcrumbBanner(manualExec));
            }
            else if (this.ExecutionInfo.ApplicationId != null)
            {
                this.MainContent.Add(new ApplicationNavigationBanner(
                    this.ExecutionInfo.ApplicationId.Value,
                    WUtil.FormatUtcDateTime(this.ExecutionInfo.CreatedOnDate, DateTimeFormat.DateTime)
                ));
            }
        }

        /// <summary>
        /// Returns null for a null execution; otherwise plan and pipeline fields are filled only
        /// when their rows exist, while the stage is always copied.
        /// </summary>
        public PackageSetExecutionData CreateBuildExecutionData(BuildExecutions_Extended exec)
        {
            if (exec == null)
                return null;

            var data = new PackageSetExecutionData();

            var plan = DB.Plans_GetPlanByName(exec.Application_Id, exec.Plan_Name, PlanTypes.Deployment);
            if (plan != null)
            {
                data.plan = plan.Plan_Name;
                // Plans without an application ID link to the global plans overview, and the rest
                // link to the application-scoped overview.
                data.planUrl = plan.Application_Id == null ? PlansOverviewPage.BuildUrl(plan.Plan_Name) : ApplicationPlansOverviewPage.BuildUrl(plan.Application_Id.Value, plan.Plan_Name);
            }

            var pipeline = DB.Pipelines_GetPipeline(exec.Pipeline_Id);
            if (pipeline != null)
            {
                // The pipeline definition is stored as persisted XML, so it is deserialized and
                // rendered to an HTML string for the data object.
                var pipelineConfig = (Pipeline)Persistence.DeserializeFromPersistedObjectXml(pipeline.Pipeline_Configuration);
                data.pipelineBlockHtml = new PipelineBlock(pipelineConfig, pipeline).ToString();
            }

            data.stage = exec.PipelineStage_Name;

            return data;
        }

        /// <summary>
        /// Entries for one scope are loaded on demand through this Ajax method, so privileges are
        /// validated here as well, separate from the page-level check.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static async Task<object> GetLogEntries(int executionId, int scopeSequence)
        {
            // An unknown execution ID throws before any privilege check, so a log is never read
            // for an execution that could not be looked up.
            var execInfo = await new DB.Context(false).Executions_GetExecutionAsync(executionId) ?? throw new InvalidOperationException("Invalid execution ID.");
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.LogStreaming, applicationId: execInfo.Application_Id, environmentId: execInfo.Environment_Id);
            // Debug-level entries are included only when the user may also perform ViewLogs for
            // the same application and environment; the flag is cast to the YN indicator that the
            // query expects.
            var canSeeDebug = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewLogs, applicationId: execInfo.Application_Id, environmentId: execInfo.Environment_Id);

            // Each returned row is projected into the same entry data shape that RenderLogTree
            // uses for entries loaded with the page.
            return (await new DB.Context(false).Executions_GetLogEntriesAsync(executionId, scopeSequence, null, (YNIndicator)canSeeDebug)).Select(e => new ScopedExecutionLogEntryData(e));
        }

        /// <summary>
        /// The order matters: the 404 check runs first, because the title, breadcrumb and summary
        /// all dereference ExecutionInfo.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (this.ExecutionInfo == null)
                throw new HttpException(404, $"Execution ID #{this.ExecutionId} was not found.");

            this.Title = this.ExecutionInfo.PageTitle;

            this.AddBreadcrumb();

            var contentContainer = this.GetContentContainer();
            this.MainContent.Add(contentContainer);

            // Without debug rights, debug entries are filtered out by the queries, so the notice
            // explains why some groups may show no entries.
            if (!this.ExecutionInfo.CanViewDebugLogs)
            {
                contentContainer.Controls.Add(
                    InfoBox.Info(
                        new P("Your account is not authorized to view debug logs in this context, therefore certain groups' log entries may appear empty.")
                    )
                );
            }

            // Duration makes the difference absolute, so a pending execution whose start time is
            // more than one second away in either direction matches. For example, a start 30
            // seconds from now gives 30 seconds, which is over the threshold.
            if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending && this.ExecutionInfo.StartDate.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(1))
            {
                //execution is just scheduled
                contentContainer.Controls.Add(
                    InfoBox.Info(
                        new P("This execution is scheduled to to occur in the future."),
                        new ActionButtonContainer(
                            new ButtonLink(DynamicHttpHandling.GetProcessRequestDelegateUrl(ExecutionInProgressPage.CancelExecution) + "?executionId=" + this.ExecutionId, "Cancel Scheduled Execution")
                            {
                                Visible = this.ExecutionInfo.CanCancel
                            }
                        )
                    )
                );

                // A scheduled execution has no log yet, so returning here skips the log tree and
                // the action buttons and leaves only the summary and the cancel notice.
                return;
            }

            // CreateLogTree returns null when no root scope exists, and the null-conditional then
            // leaves logTreeRoot null so that no tree is rendered.
            var log = this.CreateLogTree();

            Privobex.Web.Controls.SimpleHtml.Li[] logTreeRoot = log?.root.children.Select(RenderLogTree).ToArray();
            if (logTreeRoot != null)
            {
                // The init script is inserted at index 0 of the first top-level item, so it sits
                // ahead of that item's content; it receives the execution ID and the data URL for
                // GetLogEntries.
                logTreeRoot.FirstOrDefault()?.Controls.AddAt(0, new JavascriptBlock("BmOtterScriptExecutionDetailsPage.Init(" + JavaScript.ToJson(new { ExecutionId, dataUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, int, object>)GetLogEntries) }) + ");"));
                contentContainer.Controls.Add(new Ul(logTreeRoot) { Class = "execution-details-list" });
            }

            // Set Execution Status is hidden unless the user can perform TaskAdminister. Both log
            // links pass the Debug level and differ only in the final flag, and the text view
            // opens in a new tab.
            contentContainer.Controls.Add(
                new ActionButtonContainer(
                    new OpenModalButtonLink(EditExecutionStatusPage.BuildUrl(this.ExecutionId), "Set Execution Status") { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.TaskAdminister), Class = "button solid grey" },
                    new ButtonLink(ExecutionLogHandler.BuildUrl(this.ExecutionId, MessageLevel.Debug, false), "View Log Text") { Target = "_blank", Class = "button solid blue" },
                    new ButtonLink(ExecutionLogHandler.BuildUrl(this.ExecutionId, MessageLevel.Debug, true), "Download Full Log") { Class = "button solid blue" }
                )
            );
        }

        /// <summary>
        /// Rows are added only when their value is present, so the table grows or shrinks with the
        /// execution type. The build-execution lookup returns null for other modes, and the
        /// pipeline row checks for that.
        /// </summary>
        private ContentContainer GetContentContainer()
        {
            var execInfo = DB.Builds_GetExecution(this.ExecutionId);
            var unitTestResults = DB.BuildTestResults_GetTestResults(this.ExecutionId, null);

            var summaryTable = new StyledTable();

            if (!string.IsNullOrEmpty(this.ExecutionInfo.EnvironmentName))
                summaryTable.Rows.Add(new StyledTableRow("Environment:", this.ExecutionInfo.EnvironmentName));

            if (!string.IsNullOrEmpty(this.ExecutionInfo.ServerName))
            {
                summaryTable.Rows.Add(new StyledTableRow(
                    "Server:",
                    !string.IsNullOrEmpty(this.ExecutionInfo.ServerUrl) ? (object)new A(this.ExecutionInfo.ServerUrl, this.ExecutionInfo.ServerName) : this.ExecutionInfo.ServerName)
                );
            }

            if (!string.IsNullOrEmpty(this.ExecutionInfo.PlanName))
            {
                // A plan that still exists is shown as a link, using the same
                // global-versus-application rule as CreateBuildExecutionData; an unknown name is
                // shown as plain text.
                var plan = DB.Plans_GetPlanByName(this.ExecutionInfo.ApplicationId, this.ExecutionInfo.PlanName, PlanTypes.Deployment);
                if (plan != null)
                    summaryTable.Rows.Add(new StyledTableRow("Plan:", new A(plan.Application_Id == null ? PlansOverviewPage.BuildUrl(plan.Plan_Name) : ApplicationPlansOverviewPage.BuildUrl(plan.Application_Id.Value, plan.Plan_Name), plan.Plan_Name)));
                else
                    summaryTable.Rows.Add(new StyledTableRow("Plan:", this.ExecutionInfo.PlanName));
            }

            if (execInfo?.Pipeline_Id != null)
            {
                var pipeline = DB.Pipelines_GetPipeline(execInfo.Pipeline_Id);
                if (pipeline != null)
                {
                    var pipelineConfig = (Pipeline)Persistence.DeserializeFromPersistedObjectXml(pipeline.Pipeline_Configuration);
                    summaryTable.Rows.Add(new StyledTableRow("Pipeline:", new StyledTableCell(
                        new PipelineBlock(pipelineConfig, pipeline),
                        new LiteralHtml(" (<i>"),
                        execInfo.PipelineStage_Name,
                        new LiteralHtml("</i>)")
                    )));
                }
            }

            if (!string.IsNullOrEmpty(this.ExecutionInfo.RepositoryMonitorName))
                summaryTable.Rows.Add(new StyledTableRow("Repository Monitor:", this.ExecutionInfo.RepositoryMonitorName));

            if (!string.IsNullOrEmpty(this.ExecutionInfo.WebhookName))
                summaryTable.Rows.Add(new StyledTableRow("Webhook:", this.ExecutionInfo.WebhookName));

            if (!string.IsNullOrEmpty(this.ExecutionInfo.CreatedByUserName))
                summaryTable.Rows.Add(new StyledTableRow("Created:", WUtil.FormatFriendlyUserActionTime(this.ExecutionInfo.CreatedByUserName, this.ExecutionInfo.CreatedOnDate, DateTimeFormat.Default)));

            // Uses the same absolute one-second test as CreateChildControls, so the label and the
            // early return agree on whether the execution is scheduled.
            var startDateIsFuture = this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending
                && this.ExecutionInfo.StartDate.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(1);

            var scheduled = startDateIsFuture;

            // The elapsed span is visible only for a running, unscheduled execution and is
            // measured up to now. For example, a start at 10:00 with no end date, viewed at 10:05,
            // gives a five-minute span.
            summaryTable.Rows.Add(new StyledTableRow(
                scheduled ? "Will start:" : "Start date:",
                new StyledTableCell(WUtil.FormatUtcDateTime(this.ExecutionInfo.StartDate, DateTimeFormat.Default), new Span("(" + FormatTimeSpan((this.ExecutionInfo.EndDate ?? DateTime.UtcNow) - this.ExecutionInfo.StartDate) + " elapsed)") { Visible = this.ExecutionInfo.EndDate == null && !scheduled })
            ));

            if (!string.IsNullOrEmpty(this.ExecutionInfo.CanceledByUserName))
                summaryTable.Rows.Add(new StyledTableRow("Canceled:", WUtil.FormatFriendlyUserActionTime(this.ExecutionInfo.CanceledByUserName, this.ExecutionInfo.CanceledOnDate, DateTimeFormat.Default)));

            // The coalesce inside never falls back here, since this branch runs only when EndDate
            // is set; the duration is end minus start.
            if (this.ExecutionInfo.EndDate != null)
            {
                summaryTable.Rows.Add(
                    new StyledTableRow(
                        "Completed date:",
                        new StyledTableCell(
                            WUtil.FormatUtcDateTime(this.ExecutionInfo.EndDate, DateTimeFormat.Default), " (" + FormatTimeSpan((this.ExecutionInfo.EndDate ?? DateTime.UtcNow) - this.ExecutionInfo.StartDate),
                            ")"
                        )
                    )
                );
            }

            // A null DriftDetected means drift was not evaluated, so the row is left out instead
            // of being shown as success.
            if (this.ExecutionInfo.DriftDetected != null)
            {
                summaryTable.Rows.Add(
                    new StyledTableRow(
                        "Drift:",
                        this.ExecutionInfo.DriftDetected.Value
                            ? InfoBlock.Drifted("Drift was detected for this execution")
                            : InfoBlock.Success("No drift was detected during this execution")
                    )
                );
            }

            // A completed execution whose status is none of the three listed values, and any run
            // state other than these three, gets no status row.
            if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Completed)
            {
                if (this.ExecutionInfo.StatusCode == ExecutionStatus.Normal)
                    summaryTable.Rows.Add(new StyledTableRow("Status:", InfoBlock.Success("Succeeded")));
                else if (this.ExecutionInfo.StatusCode == ExecutionStatus.Error)
                    summaryTable.Rows.Add(new StyledTableRow("Status:", InfoBlock.Error("Failed")));
                else if (this.ExecutionInfo.StatusCode == ExecutionStatus.Warning)
                    summaryTable.Rows.Add(new StyledTableRow("Status:", InfoBlock.Warning("Succeeded with warnings")));
            }
            else if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Pending)
            {
                summaryTable.Rows.Add(new StyledTableRow("Status:", InfoBlock.Pending("Pending")));
            }
            else if (this.ExecutionInfo.RunStateCode == ExecutionRunState.Executing)
            {
                summaryTable.Rows.Add(new StyledTableRow("Status:", InfoBlock.Executing("Executing")));
            }

            // The block is a warning unless every result passed. For example, 8 passes out of 10
            // shows "8 passed (out of 10)" in warning style, and 10 out of 10 shows it as success.
            if (unitTestResults != null && unitTestResults.Count > 0)
            {
                var passedTests = unitTestResults.Count(t => t.TestStatus_Code == TestStatusCodes.Passed);
                summaryTable.Rows.Add(
                    new StyledTableRow(
                        "Unit Test Results:",
                        new InfoBlock(
                            new A(TestResultsPage.BuildUrl(this.ExecutionId, null, null, null), $"{passedTests} passed (out of {unitTestResults.Count})")
                        )
                        {
                            BlockType = (unitTestResults.Count == passedTests ? InfoBlockType.Success : InfoBlockType.Warning),
                            Solid = false
                        }
                    )
                );
            }

            return new ContentContainer(
                new TitledContainer("Execution Details", summaryTable)
            );
        }

        /// <summary>
        /// Recursive: each child node is rendered through this method into a nested list, so the
        /// depth of the HTML matches the scope hierarchy.
        /// </summary>
        private static Li RenderLogTree(LogTreeNode node)
        {
            object getEntries()
            {
                // Entries are null for scopes whose entries were not loaded with the page, and
                // those get an empty placeholder inside the template container.
                if (node.data.entries != null)
                {
                    return new Div(
                        new Pre(
                            node.data.entries.SelectMany(e => new Element[] { new Span(e.text) { Class = e.cssClass, ID = $"S{e.scopeSeq}.{e.seq}" }, new Element("br") })
                        )
                    ) { Class = "log-entry-container" };
                }

                return new LiteralHtml(string.Empty);
            }

            var li = new Li(
                new H1(new Span(AH.CoalesceString(node.data.name, "Execution Logs")) { Class = node.data.imgCssClass }, new Span(FormatTimeSpan(node.data.end - node.data.start)) { Class = "duration " + node.data.imgCssClass }) { Class = "expandable" },
                new Div(getEntries()) { Class = "template-container" },
                new Div(
                    new Ul(
                        node.children.Select(RenderLogTree)
                    )
                )
            )
            {
                // The item ID is "S" plus the scope sequence, which the data-scopeseq attribute
                // below repeats in numeric form.
                ID = "S" + node.data.seq,
                Class = node.data.initiallyCollapsed ? "collapsed" : null,
            };

            li.Attributes.Add("data-scopeseq", node.data.seq.ToString());

            return li;
        }
        /// <summary>
        /// Loads every scope, loads the entries for the root and some other scopes, and marks which
        /// ancestor scopes must start expanded. The result is a lookup keyed by parent sequence
        /// from which LogTree builds the hierarchy.
        /// </summary>
        private LogTree CreateLogTree()
        {
            var forcedExpandedScopes = new HashSet<int>();
            List<ScopedExecutionLogs> scopes;
            List<ScopedExecutionLogEntries> entries;

            using (var db = new DB.Context())
            {
                scopes = db.Executions_GetExecutionLogScopes(this.ExecutionId).ToList();
                // The root is the scope with no parent that has the lowest sequence; an execution
                // with no such scope has no log tree, and null is returned.
                var rootScope = scopes.OrderBy(s => s.Scope_Sequence).FirstOrDefault(s => s.Parent_Scope_Sequence == null);
                if (rootScope == null)
                    return null;

                // The root scope's entries are fetched in full, with no second argument. The
                // second query is given 20 and runs across scopes, and it excludes root-scope rows
                // so that no root entry appears twice.
                entries = db.Executions_GetLogEntries(this.ExecutionId, rootScope.Scope_Sequence, null, (YNIndicator)this.ExecutionInfo.CanViewDebugLogs).ToList();
                entries.AddRange(db.Executions_GetLogEntries(this.ExecutionId, null, 20, (YNIndicator)this.ExecutionInfo.CanViewDebugLogs).Where(e => e.Scope_Sequence != rootScope.Scope_Sequence));

                foreach (var scope in scopes)
                {
                    // if child scope contains warn/error logs, force all parent scopes open
                    if (scope.HighestLogEntry_Level >= (int)MessageLevel.Warning)
                    {
                        var currentId = scope.Parent_Scope_Sequence;
                        while (currentId != null)
                        {
                            // A scope that is already marked had its ancestors handled by an
                            // earlier walk, so stopping here avoids repeat fetches. For example,
                            // with warnings in scopes 5 and 6 under scope 3, the second walk stops
                            // at 3 at once.
                            if (forcedExpandedScopes.Contains(currentId.Value))
                                break;
                            // First throws if a parent sequence is not among the loaded scopes, so
                            // every parent reference must point to a scope returned for this
                            // execution.
                            var current = scopes.First(s => s.Scope_Sequence == currentId);
                            // The root scope's entries were already loaded in full above, so only
                            // non-root ancestors are fetched here. A scope reached from several
                            // warning descendants is fetched only once, replacing any of its
                            // entries that were already loaded.
                            if (current.Parent_Scope_Sequence != null)
                            {
                                entries.RemoveAll(e => e.Scope_Sequence == currentId);
                                entries.AddRange(db.Executions_GetLogEntries(this.ExecutionId, currentId, null, (YNIndicator)this.ExecutionInfo.CanViewDebugLogs));
                            }

                            forcedExpandedScopes.Add(currentId.Value);
                            currentId = current.Parent_Scope_Sequence;
                        }
                    }
                }
            }

            // Despite its name, this lookup holds every loaded entry, not only warnings; a scope
            // with no loaded entries gets an empty sequence from the lookup.
            var warningLogsByScope = entries.Select(e => new ScopedExecutionLogEntryData(e)).ToLookup(e => e.scopeSeq);
            // Grouping by parent sequence puts the root under the null key, and LogTree builds the
            // hierarchy from that lookup; the forced set goes to each scope's data object.
            return new LogTree(scopes.Select(s => new ScopedExecutionLogData(s, warningLogsByScope[s.Scope_Sequence], forcedExpandedScopes)).ToLookup(s => s.parentSeq));
        }
    }
}
