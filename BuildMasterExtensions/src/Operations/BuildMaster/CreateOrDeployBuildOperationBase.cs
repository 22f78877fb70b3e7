/*
 * Shared flow for operations that create or deploy builds. ExecuteAsync resolves the target
 * application and release numbers, hands them to the subclass's CreateExecutionsAsync, and, when
 * asked, waits on all returned executions at once and logs each outcome. Failed resolution and
 * empty results never throw; they log at Error or Warning, depending on FailIfCannotCreate, and
 * end the operation. The concurrent wait tasks write the canceled flag and the completedExecutions
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    public abstract class CreateOrDeployBuildOperationBase : ExecuteOperation
    {
        private readonly List<int> completedExecutions = new List<int>();

        private bool canceled;

        /// <summary>
        /// Internal, so only types in this assembly can derive from it. It sets the defaults
        /// "latest" and true through the abstract properties, which dispatch to the subclass
        /// overrides.
        /// </summary>
        internal CreateOrDeployBuildOperationBase()
        {
            this.ReleaseNumber = "latest";
            this.WaitUntilExecutionCompletes = true;
        }

        public abstract string TargetApplicationName { get; set; }
        public abstract string ReleaseNumber { get; set; }
        public abstract bool WaitUntilExecutionCompletes { get; set; }
        public abstract bool Force { get; set; }

        protected bool FailIfCannotCreate { get; set; }
        /// <summary>
        /// Subclasses can return false to silence the empty-result message when an empty array is
        /// expected.
        /// </summary>
        protected virtual bool LogIfNoExecutionsCreated => true;

        public sealed override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            var releaseData = this.GetReleaseData();
            // A null result means GetReleaseData has already logged the reason.
            if (releaseData == null)
                return;

            var executionIds = await CreateExecutionsAsync(releaseData.Item1, releaseData.Item2);
            if (executionIds.Length == 0)
            {
                if (this.LogIfNoExecutionsCreated)
                {
                    this.Log(
                        FailIfCannotCreate ? MessageLevel.Error : MessageLevel.Warning,
                        "No executions were created."
                    );
                }

                return;
            }

            if (this.WaitUntilExecutionCompletes)
            {
                // All waits start before any is awaited, so several executions are watched at once
                // and this step ends when the last one does.
                var subTasks = new List<Task>();
                foreach (var executionId in executionIds)
                    subTasks.Add(this.WaitForExecution(executionId, context.CancellationToken));

                await Task.WhenAll(subTasks);
                // Set by any wait that saw cancellation; the error is logged once, after all waits
                // have ended.
                if (this.canceled)
                {
                    this.LogError("Operation canceled.");
                }
            }
        }

        protected abstract Task<int[]> CreateExecutionsAsync(
            Applications_Extended application, 
            string[] releaseNumbers
        );
        // Verify that ReleaseNumber is a valid release number or "latest" and retrieve resulting release number.
        private Tuple<Applications_Extended, string[]> GetReleaseData()
        {
            var application = Privobex.BuildMaster.ApplicationCache.GetApplication(this.TargetApplicationName);
            if (application == null)
            {
                this.LogError($"Could not find application named \"{this.TargetApplicationName}\".");
                return null;
            }

            // An empty ReleaseNumber means building without a release, which is allowed unless the
            // application's ReleaseUsage is Required.
            if (string.IsNullOrEmpty(this.ReleaseNumber))
            {
                var appConfig = ApplicationConfiguration.TryCreate(application);
                if (appConfig.ReleaseUsage == ReleaseUsageSettings.Required)
                {
                    this.Log(
                        FailIfCannotCreate ? MessageLevel.Error : MessageLevel.Warning,
                        $"Application \"{application.Application_Name}\" does not allow builds without an associated release."
                    );
                    return null;
                }
                else
                {
                    // A one-element array holding null, so the subclass runs exactly once with a
                    // null release number.
                    return Tuple.Create(application, new string[1]);
                }
            }

            var activeReleases = DB.Releases_GetReleases(
                application.Application_Id, 
                "Active", 
                null, 
                null
            );

            // This check comes before the branches below, which is what lets the "latest" case
            // call First without an empty-sequence exception.
            if (activeReleases.Count == 0)
            {
                this.Log(
                    this.FailIfCannotCreate ? MessageLevel.Error : MessageLevel.Warning,
                    $"Application \"{application.Application_Name}\" has no active releases."
                );
                return null;
            }

            var releasesToUse = new List<string>(activeReleases.Count);
            if (string.Equals(this.ReleaseNumber, "all", StringComparison.OrdinalIgnoreCase))
            {
                // For "all", every active release is used, in the order the query returns them.
                releasesToUse.AddRange(activeReleases.Select(r => r.Release_Number));
            }
            else if (string.Equals(this.ReleaseNumber, "latest", StringComparison.OrdinalIgnoreCase))
            {
                // use the most recently created release across pipelines
                releasesToUse.Add(
                    activeReleases
                        .OrderByDescending(r => r.Release_Sequence)
                        .Select(r => r.Release_Number)
                        .First()
                );
            }
            else
            {
                // Matching ignores case, but the stored Release_Number is what gets passed on, so
                // "v1.0-rc" yields the release stored as "V1.0-RC".
                var release = activeReleases.FirstOrDefault(r => string.Equals(r.Release_Number, this.ReleaseNumber, StringComparison.OrdinalIgnoreCase));
                if (release == null)
                {
                    this.Log(
                        this.FailIfCannotCreate ? MessageLevel.Error : MessageLevel.Warning,
                        $"Application \"{application.Application_Name}\" does not have an active \"{this.ReleaseNumber}\" release."
                    );
                    return null;
                }

                releasesToUse.Add(release.Release_Number);
            }

            return Tuple.Create(application, releasesToUse.ToArray());
        }
        // Check execution to ensure it completed successfully.
        private async Task WaitForExecution(int executionId, CancellationToken cancellationToken)
        {
            try
            {
                await BuildModel.WaitForExecutionAsync(executionId, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A canceled wait neither records the id nor reads the execution's status.
                this.canceled = true;
                return;
            }

            // The lock guards the shared list because several of these tasks may resume on
            // different threads.
            lock (this.completedExecutions)
            {
                this.completedExecutions.Add(executionId);
            }

            var execution = DB.Executions_GetPipelineStageDeploymentExecution(executionId);

            var execDescription = $"Execution #{execution.Execution_Id} ({execution.Application_Name} {execution.Release_Number} build {execution.Build_Number} to {execution.PipelineStage_Name})";
            // Status "S" logs success and "W" logs a warning; every other code is reported as
            // failed.
            if (execution.ExecutionStatus_Code == "S")
            {
                this.LogInformation($"{execDescription} completed successfully.");
                return;
            }
            else if (execution.ExecutionStatus_Code == "W")
            {
                this.LogWarning($"{execDescription} completed with warnings.");
            }
            else
            {
                this.LogError($"{execDescription} failed.");
            }
        }
    }
}
