/*
 * Shows a modal form that deploys the build of an existing execution again to the same pipeline
 * stage, with a deployment time picker and a variables prompt. The execution record is loaded
 * lazily once and shared by the application and environment scope properties and by control
 * creation. On submit, the pipeline is reloaded by id and the stage by name, new executions are
 * created for the original promotion, and the modal closes to either the running execution or the
 * build overview.
 */
using System;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Documentation;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/executions/re-execute")]
    [Tag("executions")]
    [SecuredTaskRequired(BuildMasterSecuredTask.StartBuild)]
    internal sealed class ReExecutePage : BuildMasterSimplePage, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// The execution is loaded on first access, so the scope properties and CreateChildControls
        /// share one database read. The factory reads ExecutionId when it is first evaluated, so
        /// the value is only correct after the query-string argument has been set.
        /// </summary>
        private readonly Lazy<BuildExecutions_Extended> executionInfo;

        public ReExecutePage()
        {
            this.executionInfo = new Lazy<BuildExecutions_Extended>(() => DB.Builds_GetBuildExecution(this.ExecutionId));
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }
        /// <summary>
        /// This optional yes/no argument stays false when absent and is carried through BuildUrl.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        public bool FromLastFailed { get; set; }

        /// <summary>
        /// Application and environment scope come from the execution record, not from separate
        /// query arguments.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.executionInfo.Value.Application_Id;
        int? IScopedByEnvironment.EnvironmentId => this.executionInfo.Value.Environment_Id;

        /// <summary>
        /// For example, BuildUrl(42) passes ExecutionId=42 and FromLastFailed=false to the URL
        /// builder.
        /// </summary>
        public static string BuildUrl(int executionId, bool fromLastFailed = false) => HttpArgumentProvider.BuildUrl<ReExecutePage>(Arg("ExecutionId", executionId), Arg("FromLastFailed", fromLastFailed));

        protected override void CreateChildControls()
        {
            // If the execution is missing, rendering stops here with an error naming the requested
            // id.
            var execution = this.executionInfo.Value ?? throw new InvalidOperationException("Execution " + this.ExecutionId + " does not exist.");

            // When the execution has no environment name, the title shows "N/A" in its place.
            this.Title = string.Format("Re-Deploy {0} {1} Build {2} to {3}",
                execution.Application_Name,
                execution.Release_Number,
                execution.Build_Number,
                execution.Environment_Name != null ? execution.Environment_Name : "N/A"
            );

            var ctlExecutionTimePicker = new ExecutionTimePicker(false);
            var release = DB.Releases_GetReleaseSlim(execution.Application_Id, execution.Release_Number);

            // The release's template decides how deployment variables are prompted. A null
            // template falls back to the build-based prompt below.
            var template = ReleaseTemplate.LoadFromRaft(execution.Application_Id, release.ReleaseTemplate_Name).ReleaseTemplate;

            VariablesPrompt ctlVariables;
            if (template != null)
            {
                // The prompt covers the template's deployment variables, with the application,
                // release, build and stage as the context for enumerating values.
                ctlVariables = new VariablesPrompt(
                    template.DeploymentVariables,
                    new ValueEnumerationContext(execution.Application_Id, execution.Release_Id, execution.Build_Id, execution.PipelineStage_Name)
                );
            }
            else
            {
                // Without a template, the prompt is derived from the execution's build and its
                // pipeline stage.
                ctlVariables = VariablesPrompt.ForPromotion(new DataModels.BuildModel(execution.Build_Id.Value), execution.PipelineStage_Name);
            }

            var ctlSubmitButton = new PostBackButtonLink("Re-Deploy", () =>
            {
                // Failed validation leaves the form on screen so the user can correct the inputs.
                if (!this.IsValid)
                    return;

                // The pipeline and stage are looked up again at submit time because either may
                // have been removed since the original execution. Either case raises an error
                // instead of creating executions.
                var pl = DB.Pipelines_GetPipeline(execution.Pipeline_Id);
                if (pl == null)
                    throw new InvalidOperationException("Execution pipeline has been deleted, cannot re-execute.");

                var stage = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromTable(pl).Stages.TryGetStage(execution.PipelineStage_Name);
                if (stage == null)
                    throw new InvalidOperationException("Execution pipeline stage has been deleted, cannot re-execute.");

                // New executions are created against the original promotion for the chosen stage,
                // start time and entered variables, and the new execution ids are returned.
                var executionIds = API.Builds.CreateExecutionsForStagePromotion(
                    execution.Promotion_Id,
                    stage,
                    ctlExecutionTimePicker.SelectedExecutionStartTime,
                    ctlVariables.Variables
                );

                // Only an immediate run that produced exactly one execution is followed live. A
                // scheduled run, or one that produced several executions, returns to the build
                // overview instead.
                if (ctlExecutionTimePicker.ExecuteImmediately && executionIds.Count == 1)
                {
                    this.CloseModalWindow(Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionInProgressPage.BuildUrl(executionIds[0]));
                }
                else
                {
                    // If the execution has no build id, GetValueOrDefault passes 0 to the overview
                    // URL.
                    this.CloseModalWindow(BuildOverviewPage.BuildUrl(execution.Application_Id, execution.Build_Id.GetValueOrDefault()));
                }
            });

            this.MainContent.Add(
                new SlimFormField("Deployment time:", ctlExecutionTimePicker),
                new SlimFormField("Variables:", ctlVariables),
                new ActionButtonContainer(ctlSubmitButton, new CloseModalButtonLink())
            );
        }
    }
}
