/*
 * Renders the details page for one execution and hands its data to a client-side script.
 * CreateChildControls checks that the execution exists and sets the title. It then gathers the
 * script input: execution data, build plan and pipeline data, unit test counts, an initial log
 * tree, and URLs for log paging, cancel, status change and log download. Last it adds a navigation
 * banner chosen by the execution mode. Further log entries are fetched later through the static
 * GetLogEntries endpoint, which checks privileges itself against the execution's application and
 * environment.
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
using Privobex.BuildMaster.Web.HttpArgs;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Common.WebApplication.SimpleHandlers;
using Privobex.Common.WebApplication.Pages;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Executions
{
    [CanonicalUrl("/executions/execution-details")]
    [SecuredTaskRequired(SecuredTask.Application_Executions_Executions)]
    [Tag("executions")]
    [Tag("deployments")]
    internal sealed class ExecutionDetailsPage : ExecutionDetailsPageBase, IScopedByApplication, IScopedByEnvironment, IApplicationPage
    {
        public int? ApplicationId => this.ExecutionInfo.ApplicationId;
        public PrimaryApplicationNavigationCategory? ApplicationNavigationCategory => null;
        public int? EnvironmentId => this.ExecutionInfo.EnvironmentId;
        /// <summary>
        /// The explicit interface member turns a missing application ID into 0, while the public
        /// property keeps it null.
        /// </summary>
        int IApplicationPage.ApplicationId => this.ApplicationId ?? 0;

        protected override async Task InitializeAsync()
        {
            // A null ExecutionInfo makes this comparison false, so a missing execution falls
            // through to base initialization and is reported as a 404 in CreateChildControls.
            if (this.ExecutionInfo?.Legacy == true)
                this.Context.Response.RedirectAndCompleteRequest(LegacyExecutionDetailsPage.BuildUrl(this.ExecutionId));

            await base.InitializeAsync();
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            // The stylesheet path is derived from this type's full name by GetResourcePath.
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());
        }

        public override ICombinedExecutionPageInfo GetExecutionInfo()
        {
            // The result becomes ExecutionInfo, which every other member here reads.
            return BuildMasterExecutionInfo.Create(DB.Executions_GetExecution(this.ExecutionId));
        }
        public override ExecutionDetailsPageBase.KnockoutContainerInput GetKnockoutContainerInput()
        {
            var unitTests = DB.BuildTestResults_GetTestResults(this.ExecutionId);

            // Non-build executions have no build record, so exec may be null, and
            // CreateBuildExecutionData then returns null.
            var exec = DB.Builds_GetExecution(this.ExecutionId);

            var retVal = new KnockoutContainerInput
            {
                execution = new ExecutionData(this.ExecutionInfo),
                buildExecution = this.CreateBuildExecutionData(exec),
            };

            // Counts only Passed results against the total, so 8 passed out of 10 gives
            // UnitTestData(8, 10).
            retVal.unitTest = new UnitTestData(unitTests.Count(t => t.TestStatus_Code == TestStatusCodes.Passed), unitTests.Count);
            retVal.logs = this.CreateLogTree();
            // Exposes GetLogEntries to the script as a function of (executionId, scopeSequence),
            // so scopes left out of the initial log tree can be loaded on demand.
            retVal.getLogEntriesUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, int, object>(GetLogEntries));
            retVal.testResultsUrl = TestResultsPage.BuildUrl(this.ExecutionId, null);
            // Non-cancellable executions get an empty string here, whereas changeStatusUrl below
            // uses null when it is not allowed.
            retVal.cancelUrl = this.ExecutionInfo.CanCancel
                ? DynamicHttpHandling.GetProcessRequestDelegateUrl(new Action<HttpContext>(ExecutionInProgressPage.CancelExecution)) + "?executionId=" + this.ExecutionId
                : string.Empty;
            retVal.executionId = ExecutionId;
            retVal.canViewDebugLogs = this.ExecutionInfo.CanViewDebugLogs;

            // Only global administrators get the status-change link.
            retVal.changeStatusUrl = WebUserContext.CanPerformTask(SecuredTask.Global_Administration_Admin)
                ? EditExecutionStatusPage.BuildUrl(this.ExecutionId)
                : null;

            // Both links request Debug level; the last argument is the only difference between
            // them.
            retVal.downloadUrl = ExecutionLogHandler.BuildUrl(this.ExecutionId, Diagnostics.MessageLevel.Debug, true);
            retVal.viewTextUrl = ExecutionLogHandler.BuildUrl(this.ExecutionId, Diagnostics.MessageLevel.Debug, false);

            return retVal;
        }
        public override void AddBreadcrumb()
        {
            // Only the record that matches the mode is queried and the other two stay null, so at
            // most one banner is added. Modes other than these three get no banner.
            var buildExec = (this.ExecutionInfo.ModeCode == ExecutionMode.Build) ? DB.Builds_GetExecution(this.ExecutionId) : null;
            var dcsExec = (this.ExecutionInfo.ModeCode == ExecutionMode.DatabaseChangeScript) ? DB.DatabaseChangeScripts_GetExecution(this.ExecutionId) : null;
            var manExec = (this.ExecutionInfo.ModeCode == ExecutionMode.Manual) ? DB.Executions_GetManualExecution(this.ExecutionId) : null;
            if (buildExec != null)
            {
                this.MainContent.Add(
                    new ApplicationNavigationBanner(
                        buildExec.Application_Id,
                        BuildMaster.Web.WUtil.FormatUtcDateTime(buildExec.CreatedOn_Date, BuildMaster.Web.DateTimeFormat.ShortDateTime),
                        buildExec
                    )
                );
            }
            else if (dcsExec != null)
            {
                this.MainContent.Add(
                    new ApplicationNavigationBanner(
                        dcsExec.Application_Id,
                        "Execution #" + dcsExec.Execution_Id,
                        dcsExec
                    )
                );
            }
            else if (manExec != null)
            {
                this.MainContent.Add(new BreadcrumbBanner(manExec));
            }
        }
        /// <summary>
        /// Fills plan and pipeline details only when their rows are found, but always copies the
        /// stage name.
        /// </summary>
        public PackageSetExecutionData CreateBuildExecutionData(BuildExecutions_Extended exec)
        {
            if (exec == null)
                return null;

            var retVal = new PackageSetExecutionData();
            // Only deployment plans are matched by name.
            var plan = DB.Plans_GetPlanByName(exec.Application_Id, exec.Plan_Name, PlanTypes.Deployment);
            if (plan != null)
            {
                retVal.plan = plan.Plan_Name;
                // A plan tied to an application links to that application's plans page; a plan
                // with no application links to the global plans page.
                retVal.planUrl = plan.Application_Id.HasValue
                    ? ApplicationPlansOverviewPage.BuildUrl(plan.Application_Id.Value, plan.Plan_Name)
                    : BuildMaster.Web.WebApplication.Pages.Plans.PlansOverviewPage.BuildUrl(plan.Plan_Name);
            }

            var pipeline = DB.Pipelines_GetPipeline(exec.Pipeline_Id);
            if (pipeline != null)
            {
                // The pipeline configuration is stored as persisted-object XML and is deserialized
                // so it can be rendered as a pipeline block.
                var pipelineConfig = (Pipeline)Serialization.Persistence.DeserializeFromPersistedObjectXml(pipeline.Pipeline_Configuration);

                retVal.pipelineBlockHtml = new PipelineBlock(pipelineConfig, pipeline).ToString();
            }
            retVal.stage = exec.PipelineStage_Name;

            return retVal;
        }

        [AjaxMethod]
        [BuildMaster.Web.Security.ForceManualTaskValidation]
        private static async Task<object> GetLogEntries(int executionId, int scopeSequence)
        {
            // As a static AJAX method this has no page state, so it reloads the execution to learn
            // its application and environment for the privilege checks.
            var exec = await new DB.Context(false).Executions_GetExecutionAsync(executionId);
            if (exec == null)
                throw new InvalidOperationException("Invalid execution ID.");

            WebUserContext.ValidatePrivileges(SecuredTask.Application_Executions_Executions, null, exec.Application_Id, exec.Environment_Id);

            // Debug-level entries are returned only to users who hold the debug-log task for this
            // application and environment.
            var canViewDebugLogs = WebUserContext.CanPerformTask(SecuredTask.Application_Executions_DebugLogs, null, exec.Application_Id, exec.Environment_Id);

            var logs = await new DB.Context(false).Executions_GetLogEntriesAsync(executionId, scopeSequence, null, canViewDebugLogs);

            return logs.Select(e => new ScopedExecutionLogEntryData(e));
        }
        public static string BuildUrl(int executionId, bool? noAutoRedirect = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionDetailsPage>(
                Arg("ExecutionId", executionId),
                Arg("NoAutoRedirect", noAutoRedirect)
            );
        }

        protected override void CreateChildControls()
        {
            // Fails the request with 404 before the title is read, because ExecutionInfo is null
            // when the ID matches no execution.
            if (this.ExecutionInfo == null)
                throw new HttpException(404, $"Execution ID #{this.ExecutionId} was not found.");

            this.Title = this.ExecutionInfo.PageTitle;

            var knockout = new SharedSimplePage.KnockoutContainer(this)
            {
                EntryPoint = "BmOtterScriptExecutionDetailsPage.Init",
                InputArguments = this.GetKnockoutContainerInput(),
            };

            // The banner is added before the content container, so it precedes the script-driven
            // content in MainContent.
            this.AddBreadcrumb();

            this.MainContent.Add(new ContentContainer(knockout));
        }

        /// <summary>
        /// Returns null when no root scope exists. Otherwise it returns scopes grouped by parent,
        /// each carrying its loaded entries and the set of scopes forced open.
        /// </summary>
        private LogTree CreateLogTree()
        {
            var forcedExpandedScopes = new HashSet<int>();

            List<ScopedExecutionLogs> scopeLogs;
            ILookup<int, ScopedExecutionLogEntryData> warningLogsByScope;

            using (var context = new DB.Context())
            {
                scopeLogs = context.Executions_GetExecutionLogScopes(this.ExecutionId).ToList();

                // The root is the lowest-sequence scope that has no parent.
                var rootScope = scopeLogs.OrderBy(s => s.Scope_Sequence).FirstOrDefault(s => s.Parent_Scope_Sequence == null);
                if (rootScope == null)
                    return null;

                var logs = context.Executions_GetLogEntries(this.ExecutionId, rootScope.Scope_Sequence, null, this.ExecutionInfo.CanViewDebugLogs == true).ToList();
                // Entries from the unscoped query are added next, without the root scope's
                // entries, which the line above already loaded in full.
                logs.AddRange(context.Executions_GetLogEntries(this.ExecutionId, null, 20, this.ExecutionInfo.CanViewDebugLogs == true).Where(e => e.Scope_Sequence != rootScope.Scope_Sequence));

                // load and force expand every ancestor of a scope that holds warnings or errors
                const int WarningLevel = 20;
                // Example: with scopes 1 (root) → 2 → 3 and a warning in 3, the walk visits 2
                // (marks it and reloads its entries in full), then 1 (marks it only), then stops
                // at null. The flagged scope itself is marked only if it is an ancestor of another
                // flagged scope.
                foreach (var scope in scopeLogs)
                {
                    if (scope.HighestLogEntry_Level >= WarningLevel)
                    {
                        int? currentId = scope.Parent_Scope_Sequence;
                        while (currentId != null)
                        {
                            // Every parent sequence must be among the loaded scopes; otherwise
                            // First throws.
                            var current = scopeLogs.First(s => s.Scope_Sequence == currentId);
                            // A scope shared by several flagged descendants is loaded only once,
                            // and the root scope is already loaded in full.
                            if (forcedExpandedScopes.Add(currentId.Value) && currentId != rootScope.Scope_Sequence)
                            {
                                // Entries this scope got from the unscoped query are removed
                                // first, so the full reload does not add them twice.
                                logs.RemoveAll(e => e.Scope_Sequence == currentId);
                                logs.AddRange(context.Executions_GetLogEntries(this.ExecutionId, currentId, null, this.ExecutionInfo.CanViewDebugLogs == true));
                            }
                            currentId = current.Parent_Scope_Sequence;
                        }
                    }
                }

                warningLogsByScope = logs.Select(e => new ScopedExecutionLogEntryData(e)).ToLookup(e => e.scopeSeq);
            }

            // The root scope sits under the null parent key, and each scope looks up its children
            // by its own sequence.
            var tree = scopeLogs.Select(s => new ScopedExecutionLogData(s, warningLogsByScope[s.Scope_Sequence], forcedExpandedScopes)).ToLookup(s => s.parentSeq);

            return new LogTree(tree);
        }
    }
}
