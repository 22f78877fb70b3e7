/*
 * Serves a page that follows a running execution and its related executions, plus the Ajax
 * endpoints behind it. The execution rows are looked up lazily by the query-string ID. A pending
 * execution that has waited more than ten seconds is redirected to the details page; otherwise the
 * page builds a banner, a title and a Knockout container. The container's input holds a first
 * progress snapshot and the URL of GetProgress, which the client polls with the next log sequence.
 * Each snapshot passes through GetUpdateData, which rechecks the same mode-based privileges as the
 * page, and CancelExecution cancels the execution inside a database transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Results;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.ManualExecutions;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Triggers;
using Privobex.BuildMaster.Web.Bootstrap;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Tables = Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    [CanonicalUrl("/executions/execution-in-progress")]
    [SecuredTaskRequired(BuildMasterSecuredTask.TriggerBuilds)]
    internal sealed class ExecutionInProgressPage : BuildMasterSimplePage, ISecuredByApplication, ISecuredByEnvironment, IPrivilegesValidator
    {
        /// <summary>
        /// Caches the execution and its related rows for this page instance, so the database is
        /// queried at most once per request.
        /// </summary>
        private readonly Lazy<IList<Tables.Executions_Related>> getExecutions;

        public ExecutionInProgressPage()
        {
            // The query is wrapped in a Lazy because the constructor runs before ExecutionId is
            // bound from the query string; the lambda reads ExecutionId only when Value is first
            // used.
            this.getExecutions = new Lazy<IList<Tables.Executions_Related>>(() => DB.Executions_GetExecutionAndRelated(this.ExecutionId));
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Picks the requested row out of the related list on every access. It is null when the ID
        /// matches no row, and callers check for that before using it.
        /// </summary>
        private Privobex.BuildMaster.Data.Tables.Executions_Related Execution => this.getExecutions.Value.FirstOrDefault(e => e.Execution_Id == this.ExecutionId);

        /// <summary>
        /// Both security interfaces read the application and environment IDs from the fetched
        /// execution row.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.Execution.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId => this.Execution.Environment_Id;

        /// <summary>
        /// A null redirectUrl is passed to the URL builder like any other argument; the property on
        /// this page is optional.
        /// </summary>
        public static string BuildUrl(int executionId, string redirectUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<ExecutionInProgressPage>(Arg("ExecutionId", executionId), Arg("RedirectUrl", redirectUrl));
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
            var execution = this.Execution;
            // A missing execution skips the privilege check here, so CreateChildControlsAsync can
            // answer with a 404 instead.
            if (execution == null)
                return;

            ValidateExecutionPrivileges(execution);
        }

        /// <summary>
        /// The privileges to follow an execution, by its mode; the page and its progress poll both check them.
        /// </summary>
        private static void ValidateExecutionPrivileges(Tables.Executions_Related execution)
        {
            // Build-related modes (pipeline stage, stage target and build trigger) need
            // TriggerBuilds, scoped to the execution's application and environment.
            if (execution.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || execution.ExecutionMode_Code == ExecutionMode.BuildTrigger || execution.ExecutionMode_Code == ExecutionMode.PipelineStage)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.TriggerBuilds, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);
            }
            else if (execution.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ChangeScriptsManage, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);
            }
            else if (execution.ExecutionMode_Code == ExecutionMode.Manual && !string.IsNullOrEmpty(execution.ManualExecution_Configuration))
            {
                // For manual executions, the stored XML configuration is deserialized, and the
                // type of the resulting operation decides which privilege is required.
                object operation = Persistence.DeserializeFromPersistedObjectXml(execution.ManualExecution_Configuration);
                if (operation is Privobex.BuildMaster.Applications.ImportExport.ApplyTemplateExecution
                    || operation is Privobex.BuildMaster.Applications.ImportExport.ExportApplicationExecution
                    || operation is Privobex.BuildMaster.Applications.ImportExport.ImportApplicationExecutionBase
                    || operation is Privobex.BuildMaster.Windows.ServiceApplication.Issues.IssueSourceExecution
                    || operation is CloneApplicationExecution
                    || operation is DeployConfigFileExecution
                    )
                {
                    // Application-level operations such as import, export, templates, cloning,
                    // issue sources and config-file deploys need ApplicationsManage, with no
                    // application scope.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ApplicationsManage);
                }
                else if (operation is DeployConfigFileExecution deployConfigExec)
                {
                    var rawResults = DB.ConfigurationFiles_GetConfigurationFile(deployConfigExec.ConfigFileId);
                    var configFile = rawResults.ConfigurationFiles_Extended.FirstOrDefault();
                    // The config file's owning application scopes the check; if no file row is
                    // found, a null application ID is passed.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ConfigFilesManage, applicationId: configFile?.Application_Id);
                }
                else
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.GlobalExecutions);
                }
            }
            else
            {
                // Any other mode ends here, and so does a Manual execution whose configuration is
                // null or empty.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.GlobalExecutions);
            }
        }

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            // Adds the cookie, jQuery UI core and AH scripts on top of whatever the base page
            // includes.
            this.IncludeClientResources(
                WebResources.Uninclused.jquery_cookie,
                PrivobexLibWebCR.jqui_core,
                PrivobexLibWebCR.AH
            );
        }

        protected async override Task CreateChildControlsAsync()
        {
            var exec = this.Execution;
            // A 404 is raised when the lookup returned no row whose ID matches the query string.
            if (exec == null)
                throw new HttpException(404, string.Format("Execution ID #{0} was not found.", this.ExecutionId));

            // if PENDING for a few seconds (i.e. no one is waiting for this page to appear), then just redirect to the regular story
            if (this.Execution.ExecutionRunState_Code == ExecutionRunState.Pending && this.Execution.Start_Date.Subtract(DateTime.UtcNow).Duration() > TimeSpan.FromSeconds(10))
            {
                this.Context.Response.RedirectAndCompleteRequest(ExecutionDetailsPage.BuildUrl(this.ExecutionId));
                return;
            }

            if (this.Execution.Application_Id != null)
            {
                // Pages tied to an application show that application's navigation banner with the
                // creation time; executions with no application get an administration breadcrumb
                // instead.
                this.MainContent.Add(
                    new ApplicationNavigationBanner(
                        this.Execution.Application_Id.Value,
                        WUtil.FormatUtcDateTime(exec.CreatedOn_Date, DateTimeFormat.Long),
                        exec
                    )
                );
            }
            else
            {
                // At this point the breadcrumb reads this.Title, which the code below has not yet
                // set.
                this.MainContent.Add(
                    new BreadcrumbBanner
                    {
                        {"Administration", AdministrationOverviewPage.BuildUrl()},
                        {"Executions", ExecutionsOverviewPage.BuildUrl()},
                        this.Title
                    }
                );
            }

            // Builds a title such as "App 1.0 (Build 12) to Integration (target)", where the
            // release name wraps the build label only when a release exists.
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStage || exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget)
            {
                var title = "Build " + exec.Build_Number;
                if (exec.Release_Id != null)
                    title = exec.Release_Name + " (" + title + ")";

                var toTitle = exec.PipelineStage_Name;
                if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget)
                {
                    // A stage-target execution is expected to carry a build ID and a target index;
                    // Value throws if either is null.
                    var build = new BuildModel(exec.Build_Id.Value);
                    // The target label is appended only when the build has a pipeline and it can
                    // describe the target at that index.
                    var target = build.Pipeline?.TryDescribeTarget(exec.PipelineStage_Name, exec.PipelineStageTarget_Index.Value);
                    if (target != null)
                        toTitle += " (" + target + ")";
                }

                this.Title = exec.Application_Name + " " + title + " to " + toTitle;
            }
            else if (exec.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript)
            {
                this.Title = "Change Script Execution Status for " + exec.Application_Name;
            }
            else
            {
                this.Title = "Execution #" + this.ExecutionId;
            }

            this.MainContent.Add(
                new ContentContainer(
                    new InfoBox(
                        InfoBoxType.Warning,
                        new Div(
                            "No executions can occur when the BuildMaster service is not running. Visit the ",
                            (WebUserContext.CanPerformTask(BuildMasterSecuredTask.GlobalExecutions) ? new A(AdministrationOverviewPage.BuildUrl(), "administration section") : (object)new Span("administration section")),
                            " to start the service.",
                            new P("Refresh this page to hide this message once the service is started.")
                        )
                    )
                    {
                        // The warning is shown only when the configuration does not suppress it
                        // and the service reports Stopped.
                        Visible = !BuildMasterConfig.Web.IgnoreServiceWarning && ServiceUtil.GetStatus() == ExtendedServiceStatus.Stopped
                    },
                    new KnockoutContainer(this)
                    {
                        EntryPoint = "ExecutionInProgressPage.Init",
                        InputArguments = await this.GetKnockoutContainerInput()
                    }
                )
            );
        }


        private async Task<PageInputData> GetKnockoutContainerInput()
        {
            var exec = this.Execution;

            string redirectUrl = null;
            // An explicit redirect from the query string wins over the one derived from the
            // execution.
            if (!string.IsNullOrEmpty(this.RedirectUrl))
                redirectUrl = this.RedirectUrl;
            if (redirectUrl == null)
                redirectUrl = BuildRedirectUrl(exec);

            // The mode rule is the same as in CancelExecution: build modes need CancelBuilds in
            // scope, and every other mode needs GlobalExecutions.
            var canCancel = CanCancel(exec);
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.PipelineStage || exec.ExecutionMode_Code == ExecutionMode.BuildTrigger)
            {
                // BuildRedirectUrl returns null for BuildTrigger, so build-trigger executions fall
                // back to the build overview here.
                if (redirectUrl == null)
                    redirectUrl = BuildOverviewPage.BuildUrl(exec);
            }

            // The first snapshot starts at log sequence 0 and asks for debug entries; it also
            // rechecks privileges through GetUpdateData.
            var updateData = await GetUpdateData(exec.Execution_Id, 0, showDebug: true).ConfigureAwait(false);

            return new PageInputData
            {
                InitialExecutionId = this.ExecutionId,
                UpdateUrl = Ajax.GetUrl((Func<int, int, bool, object>)GetProgress),
                RedirectUrl = redirectUrl,
                CanShowDebug = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ExecutionsDebug, applicationId: exec.Application_Id, environmentId: exec.Environment_Id),
                Executions = updateData.Executions,
                ExecutionsEnded = updateData.ExecutionsEnded,
                ServiceError = updateData.ServiceError
            };
        }

        [AjaxMethod, WriteExceptionsAsText]
        [ForceManualTaskValidation]
        private static async Task<object> GetProgress(int executionId, int nextLogSequence, bool showDebug)
        {
            return await GetUpdateData(executionId, nextLogSequence, showDebug);
        }

        [AjaxMethod]
        [ForceManualTaskValidation]
        internal static async Task CancelExecution(HttpContext context)
        {
            // The ID comes from the raw query string; a missing or non-numeric value makes
            // int.Parse throw before any database work starts.
            int executionId = int.Parse(context.Request.QueryString["executionId"]);
            
            using (var db = new DB.Context())
            {
                // The lookup, the privilege check and the cancel run in one transaction. The early
                // return below leaves it uncommitted, while disposing the context.
                db.BeginTransaction();

                var allExecutions = await db.Executions_GetExecutionAndRelatedAsync(executionId);
                var exec = allExecutions.FirstOrDefault(e => e.Execution_Id == executionId);
                // Cancelling an execution that is missing or already cancelled does nothing and
                // sends no redirect.
                if (exec == null || exec.CanceledOn_Date != null)
                    return;

                if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.PipelineStage || exec.ExecutionMode_Code == ExecutionMode.BuildTrigger)
                {
                    // Build modes need CancelBuilds scoped to the execution's application and
                    // environment; all other modes need GlobalExecutions.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.CancelBuilds, applicationId: exec.Application_Id, environmentId: exec.Environment_Id);
                }
                else
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.GlobalExecutions);
                }

                await db.Executions_CancelExecutionAsync(executionId);
                // The commit happens before any redirect, so the cancel is stored before the
                // response changes.
                db.CommitTransaction();

                // Stage executions return to their build overview; every other mode, including
                // BuildTrigger, reloads this page for the same execution.
                if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.PipelineStage)
                {
                    context.Response.Redirect(BuildOverviewPage.BuildUrl(exec));
                }
                else
                {
                    context.Response.Redirect(BuildUrl(executionId));
                }
            }
        }

        /// <summary>
        /// Checks the same rule as CancelExecution, but with CanPerformTask, which gives a yes or
        /// no answer that the page can use.
        /// </summary>
        private static bool CanCancel(Tables.Executions_Related exec)
        {
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.PipelineStage || exec.ExecutionMode_Code == ExecutionMode.BuildTrigger)
            {
                return WebUserContext.CanPerformTask(BuildMasterSecuredTask.CancelBuilds, applicationId: exec.Application_Id, environmentId: exec.Environment_Id);
            }
            else
            {
                return WebUserContext.CanPerformTask(BuildMasterSecuredTask.GlobalExecutions);
            }
        }

        /// <summary>
        /// Returns where the client should go once the execution finishes, or null when the mode or
        /// operation has no natural destination.
        /// </summary>
        private static string BuildRedirectUrl(Tables.Executions_Related exec)
        {
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.PipelineStage)
            {
                return BuildOverviewPage.BuildUrl(exec);
            }
            else if (exec.ExecutionMode_Code == ExecutionMode.Manual)
            {
                object operation = Persistence.DeserializeFromPersistedObjectXml(exec.ManualExecution_Configuration);
                // Issue-source operations with an application go to that application's issues
                // page, filtered by release number when a release ID resolves to a release.
                if (operation is Privobex.BuildMaster.Windows.ServiceApplication.Issues.IssueSourceExecution issueOp && issueOp.ApplicationId != null)
                {
                    string releaseNumber = null;
                    if (issueOp.ReleaseId != null)
                        releaseNumber = DB.Releases_GetReleaseById(issueOp.ReleaseId.Value)?.Release_Number;

                    return IssuesOverviewPage.BuildUrl(issueOp.ApplicationId.Value, releaseNumber);
                }
                else if (operation is Privobex.BuildMaster.Applications.ImportExport.ImportApplicationExecution impOp && !string.IsNullOrWhiteSpace(impOp.ApplicationName))
                {
                    // An imported application is found by name in the cache; if the name is not
                    // found, the method falls through to null.
                    var application = ApplicationCache.GetApplication(impOp.ApplicationName);
                    if (application != null)
                    {
                        return ApplicationOverviewPage.BuildUrl(application.Application_Id);
                    }
                }
            }

            return null;
        }

        private static async Task<PageUpdateData> GetUpdateData(int executionId, int nextLogSequence, bool showDebug)
        {
            // The models cover the requested execution and its related ones. Log entries start at
            // nextLogSequence, so each poll returns only new entries.
            var executionModels = await ExecutionModel.GetModelsAsync(executionId, nextLogSequence, showDebug);
            // First throws if the requested execution is not among the models, so the caller gets
            // an error rather than an empty snapshot.
            var exec = executionModels.First(e => e.Id == executionId);

            // Every poll rechecks privileges against the requested execution, which blocks an ID
            // swapped in the polling URL.
            ValidateExecutionPrivileges(exec.Execution);

            return new PageUpdateData
            {
                Executions = executionModels,
                ServiceError = executionModels.Any(m => m.ServiceError),
                RedirectUrl = executionModels.Select(m => BuildRedirectUrl(m.Execution)).FirstOrDefault(u => u != null),
                ExecutionsEnded = executionModels.All(m => m.RunState == ExecutionRunState.Completed),
                AnyExecutionsFailed = executionModels.Any(m => m.Status == Domains.ExecutionStatus.Error)
            };
        }

        /// <summary>
        /// The snapshot sent on each poll; every property is set from the loaded execution models.
        /// </summary>
        private class PageUpdateData
        {
            public IEnumerable<ExecutionModel> Executions { get; set; }
            public string RedirectUrl { get; set; }
            public bool ServiceError { get; set; }
            public bool ExecutionsEnded { get; set; }
            public bool AnyExecutionsFailed { get; set; }
        }
        /// <summary>
        /// Adds the values the client needs only once: the starting ID, the polling URL and whether
        /// debug logs may be shown.
        /// </summary>
        private sealed class PageInputData : PageUpdateData
        {
            public int InitialExecutionId { get; set; }
            public string UpdateUrl { get; set; }
            public bool CanShowDebug { get; set; }
        }
    }
}
