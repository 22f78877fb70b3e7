/*
 * Blocks the running execution until deployments already in progress for one application's named
 * pipeline stage have finished. ExecuteAsync looks up the application, takes its in-progress
 * executions for that stage, and narrows them first by the release selector and then by the build
 * selector. The build filter comes from the local SetBuildNumberAsync, which reassigns the
 * captured waitFor query. The current execution is then excluded and the rest are awaited
 * together. GetDescription builds the display text from configuration, and FormatDeployment labels
 * executions for logs and progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    [DisplayName("Wait for Deployments")]
    [Description("Waits for deployments to a pipeline stage to complete.")]
    [Tag("buildmaster"), Tag("releases"), Tag("builds")]
    [ScriptNamespace("BuildMaster", PreferUnqualified = true)]
    [ScriptAlias("WaitFor-Deployments")]
    [Example("WaitFor-Deployments\n(\n    Application: Jalvoria.Packager,\n    ReleaseNumber: 1.0.0,\n    BuildNumber: 10,\n    PipelineStage: Integration\n);")]
    public sealed class WaitForDeploymentsOperation : ExecuteOperation
    {
        [Required]
        [ScriptAlias("Application")]
        [DisplayName("In application")]
        [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
        public string ApplicationName { get; set; }
        [DefaultValue("any")]
        [ScriptAlias("ReleaseNumber")]
        [DisplayName("Release number")]
        [Description("This may be a specific release number, \"latest\" or \"any\".")]
        public string ReleaseNumber { get; set; } = "any";
        [DefaultValue("any")]
        [ScriptAlias("BuildNumber")]
        [DisplayName("Build number")]
        [Description("This may be a specific release number, \"latest\" or \"any\".")]
        public string BuildNumber { get; set; } = "any";
        [Required]
        [ScriptAlias("PipelineStage")]
        [DisplayName("Pipeline stage")]
        public string PipelineStageName { get; set; }

        /// <summary>
        /// Kept as an immutable list behind a volatile reference, so a reader sees either the old
        /// list or the new one whole; changing it means swapping the reference.
        /// </summary>
        private volatile ImmutableList<PipelineStageTargetExecutions_Extended> inProgress = ImmutableList<PipelineStageTargetExecutions_Extended>.Empty;

        public override OperationProgress GetProgress()
        {
            // Read once into a local so the emptiness check and the formatted text come from the
            // same list.
            var list = this.inProgress;
            // Null means there is no progress text to show.
            if (list.IsEmpty)
                return null;
            return new OperationProgress(null, "Waiting for " + string.Join(", ", list.Select(FormatDeployment)) + "...");
        }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            if (string.IsNullOrWhiteSpace(this.ApplicationName))
            {
                this.LogError("Missing required argument: Application");
                return;
            }

            // The application is looked up by name; a null result ends the operation with a logged
            // error rather than an exception.
            var app = await DB.Applications_GetApplicationAsync(null, this.ApplicationName);
            if (app is null)
            {
                this.LogError($"Application \"{this.ApplicationName}\" not found.");
                return;
            }

            // Stage names are compared ignoring case, and ToList runs the query once so the count
            // check and later filters use the same snapshot.
            var executionsInProgress = (await DB.Builds_GetExecutionsInProgressAsync(app.Application_Id))
                .Where(e => string.Equals(e.PipelineStage_Name, this.PipelineStageName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (executionsInProgress.Count == 0)
            {
                this.LogInformation($"{app.Application_Name} has no deployments in progress.");
                return;
            }

            // Stays a deferred sequence: each selector layers another Where, and
            // SetBuildNumberAsync can add one by reassigning this captured variable.
            IEnumerable<PipelineStageTargetExecutions_Extended> waitFor = executionsInProgress;

            if (string.Equals(this.ReleaseNumber, "latest", StringComparison.OrdinalIgnoreCase))
            {
                var releases = await DB.Releases_GetReleasesSlimAsync(app.Application_Id);
                // The Count check is needed because Aggregate throws on an empty list. The >=
                // keeps the earlier item on ties: sequences 3, 7, 7 select the first 7.
                var release = releases.Count > 0 ? releases.Aggregate((r1, r2) => r1.Release_Sequence >= r2.Release_Sequence ? r1 : r2) : null;
                if (release is null)
                {
                    this.LogWarning($"{app.Application_Name} has no releases but \"latest\" was specified for ReleaseNumber.");
                    return;
                }

                waitFor = waitFor.Where(e => e.Release_Id == release.Release_Id);
                // The latest build is then resolved within that release's number, not across all
                // releases.
                if (!await SetBuildNumberAsync(release.Release_Number))
                    return;
            }
            else if (string.IsNullOrWhiteSpace(this.ReleaseNumber) || string.Equals(this.ReleaseNumber, "any", StringComparison.OrdinalIgnoreCase))
            {
                // Null makes a "latest" build lookup search builds from every release.
                if (!await SetBuildNumberAsync(null))
                    return;
            }
            else
            {
                // A specific release is matched by number ignoring case, and the same number
                // bounds the build lookup below.
                waitFor = waitFor.Where(e => string.Equals(e.Release_Number, this.ReleaseNumber, StringComparison.OrdinalIgnoreCase));

                if (!await SetBuildNumberAsync(this.ReleaseNumber))
                    return;
            }

            var bmContext = (IBuildMasterContext)context;
            // Leaves out the execution running this operation, since waiting on itself would never
            // complete.
            var executionsToWaitFor = waitFor.Where(e => e.Execution_Id != bmContext.ExecutionId).ToList();
            if (executionsToWaitFor.Count == 0)
            {
                this.LogInformation("Nothing to wait for.");
                return;
            }

            // One wait is started per execution, so all are awaited concurrently and all honour
            // the context's cancellation token.
            var tasks = new List<Task>(executionsToWaitFor.Count);
            foreach (var execution in executionsToWaitFor)
            {
                this.LogDebug($"Waiting for execution (ID={execution.Execution_Id}) {FormatDeployment(execution)}...");
                tasks.Add(BuildModel.WaitForExecutionAsync(execution.Execution_Id, context.CancellationToken));
            }

            // Completes when every wait has finished; if any wait faults or is cancelled, the
            // exception surfaces here.
            await Task.WhenAll(tasks);
            return;

            // Returns false after logging a warning, so that ExecuteAsync stops without waiting on
            // anything.
            async ValueTask<bool> SetBuildNumberAsync(string releaseNumber)
            {
                if (string.Equals(this.BuildNumber, "latest", StringComparison.OrdinalIgnoreCase))
                {
                    Builds_Extended build;
                    if (releaseNumber == null)
                    {
                        var builds = await DB.Builds_GetBuildsAsync(app.Application_Id, null);
                        // Across releases, the newest release wins before the build sequence is
                        // considered, and a null release sequence counts as 0. For example,
                        // release 2 build 1 outranks release 1 build 9.
                        build = builds.OrderByDescending(b => b.Release_Sequence ?? 0).ThenByDescending(b => b.Build_Sequence).FirstOrDefault();
                    }
                    else
                    {
                        var builds = await DB.Builds_GetBuildsAsync(app.Application_Id, releaseNumber);
                        // Within one release, the highest Build_Sequence wins, and ties keep the
                        // earlier build.
                        build = builds.Count > 0 ? builds.Aggregate((b1, b2) => b1.Build_Sequence >= b2.Build_Sequence ? b1 : b2) : null;
                    }

                    if (build is null)
                    {
                        this.LogWarning($"{app.Application_Name} has no builds but \"latest\" was specified for BuildNumber.");
                        return false;
                    }

                    // Captures the chosen build so only executions of that exact build remain.
                    waitFor = waitFor.Where(e => e.Build_Id == build.Build_Id);
                }
                else if (!string.IsNullOrWhiteSpace(this.BuildNumber) && !string.Equals(this.BuildNumber, "any", StringComparison.OrdinalIgnoreCase))
                {
                    // A specific build number is matched ignoring case; blank or "any" leaves the
                    // query unfiltered.
                    waitFor = waitFor.Where(e => string.Equals(e.Build_Number, this.BuildNumber, StringComparison.OrdinalIgnoreCase));
                }

                return true;
            }
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // The description covers only the application and the release selector, read by
            // property name from the configuration.
            var releaseNumber = (string)config[nameof(ReleaseNumber)];
            RichDescription releaseDesc;
            if (string.IsNullOrWhiteSpace(releaseNumber) || string.Equals(releaseNumber, "any", StringComparison.OrdinalIgnoreCase))
            {
                releaseDesc = new RichDescription("for ", new Hilite("any"), " release");
            }
            else if (string.Equals(releaseNumber, "latest", StringComparison.OrdinalIgnoreCase))
            {
                releaseDesc = new RichDescription("for the ", new Hilite("latest"), " release");
            }
            else
            {
                releaseDesc = new RichDescription("for release ", new Hilite(releaseNumber));
            }
        
            return new ExtendedRichDescription(
                new RichDescription("Wait for Deployments in ", new Hilite((string)config["ApplicationName"])),
                releaseDesc
            );
        }

        /// <summary>
        /// The release phrase is dropped when Release_Name is null or empty.
        /// </summary>
        private static string FormatDeployment(PipelineStageTargetExecutions_Extended e)
        {
            if (!string.IsNullOrEmpty(e.Release_Name))
                return $"{e.Application_Name} build {e.Build_Number} of release {e.Release_Name} to deploy to {e.PipelineStage_Name}";
            else
                return $"{e.Application_Name} build {e.Build_Number} to deploy to {e.PipelineStage_Name}";
        }
    }
}
