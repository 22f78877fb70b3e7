using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Variables;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// A deployment of a build to a pipeline stage (the execution that Executions_CreatePipelineStageDeploymentExecution
/// queues for a promotion): one target execution per target of the stage (its plan, in its environment),
/// queued for the execution dispatcher, all at once or one after another as the stage says; the deployment
/// ends with the worst status its targets reached, and a failed target stops the ones after it. The
/// pipeline's event listeners hear of the deployment; after a successful one to a stage marked to promote
/// automatically, the next stage is deployed next (or, when it has approvals or deployment windows, its
/// promotion scheduled for the scheduled promotion dispatcher), and the last stage's raises Release Deployed.
/// </summary>
internal static class StageDeployment
{
    public static async Task<string> RunAsync(Executions_Extended execution, ScopedExecutionLog log, Action runExecutions, CancellationToken cancellationToken)
    {
        var (pipeline, stage, error) = GetStage(execution);
        if (stage == null)
        {
            log.Log(new LogMessageEventArgs(MessageLevel.Error, error));
            return "E";
        }
        var build = DB.Builds_GetBuildById(execution.Build_Id);
        await pipeline.HandleEventAsync(build, PipelineEvent.BeforeExecution).ConfigureAwait(false);

        if (stage.Targets.Count == 0)
        {
            log.Log(new LogMessageEventArgs(MessageLevel.Warning, $"Stage \"{stage.Name}\" has no targets."));
            return "W";
        }

        // The stage's pre-deployment steps; when they fail, no target runs.
        var status = await RunStatementsAsync(pipeline, PipelineEvent.BeforeExecution, stage.Name, execution, log, cancellationToken).ConfigureAwait(false);
        var targets = stage.Targets.Select((t, i) => (Target: t, Index: i)).ToList();
        var groups = stage.TargetExecutionMode == TargetExecutionMode.Parallel ? [targets] : targets.Select(t => new[] { t }.ToList()).ToList();
        foreach (var group in groups)
        {
            if (status == "E")
                break;
            var ids = new List<int>();
            foreach (var (target, index) in group)
            {
                var planName = target.ScriptId ?? target.PlanName;
                var id = DB.Builds_InitiateBuildExecution(execution.Promotion_Id, planName, null, target.EnvironmentName, index, execution.Execution_Id).Value;
                log.Log(new LogMessageEventArgs(MessageLevel.Information, $"Deploying plan \"{planName}\" to {target.EnvironmentName ?? "(no environment)"} as execution #{id}..."));
                ids.Add(id);
            }
            runExecutions();

            foreach (var id in ids)
            {
                var result = await WaitForExecutionAsync(id, cancellationToken).ConfigureAwait(false);
                log.Log(new LogMessageEventArgs(result == "E" ? MessageLevel.Error : result == "W" ? MessageLevel.Warning : MessageLevel.Information, $"Execution #{id} {(result == "E" ? "failed" : result == "W" ? "ended with warnings" : "succeeded")}."));
                if (result == "E" || (result == "W" && status == "S"))
                    status = result;
            }
        }

        var after = status == "E" ? PipelineEvent.AfterFailedExecution : PipelineEvent.AfterSuccessfulExecution;
        await pipeline.HandleEventAsync(build, after).ConfigureAwait(false);
        var steps = await RunStatementsAsync(pipeline, after, stage.Name, execution, log, cancellationToken).ConfigureAwait(false);
        if (steps == "E" || (steps == "W" && status == "S"))
            status = steps;
        if (status != "E")
        {
            var next = pipeline.TryGetNextStage(stage);
            if (next == null)
            {
                await pipeline.HandleEventAsync(build, PipelineEvent.AfterPipelineCompletion).ConfigureAwait(false);
                DB.Events_RaiseEvent(ReleaseDeployedEvent.EventCode, build.Application_Id, build.Release_Number);
            }
            else if (stage.AutoPromote && (next.Gate.HasApprovals || next.Gate.DeploymentWindows.Count > 0))
            {
                DB.Promotions_SchedulePromotion(execution.Build_Id, next.Name, DateTime.UtcNow, "Promoted automatically.");
                log.Log(new LogMessageEventArgs(MessageLevel.Information, $"Stage \"{next.Name}\" is scheduled: deployed once its approvals are received and in one of its deployment windows."));
            }
            else if (stage.AutoPromote)
            {
                var promotionId = await new BuildModel(build).PromoteBuildAsync(next.Name, "Promoted automatically.").ConfigureAwait(false);
                var nextId = DB.Executions_CreatePipelineStageDeploymentExecution<DeploymentVariableEntry>(promotionId, null, [], null, null);
                log.Log(new LogMessageEventArgs(MessageLevel.Information, $"Stage \"{next.Name}\" promotes automatically: deploying it as execution #{nextId}."));
                runExecutions();
            }
        }
        return status;
    }

    /// <summary>Runs the build's pipeline's listeners on its completion (or rejection), which Pipeline.HandleEventAsync queued as this execution.</summary>
    public static Task<string> RunCompletionAsync(Executions_Extended execution, ScopedExecutionLog log, CancellationToken cancellationToken)
    {
        var build = DB.Builds_GetBuildById(execution.Build_Id);
        var pipeline = Pipeline.LoadFromRaft(build.Application_Id, build.Pipeline_Name);
        if (!pipeline.Valid)
        {
            log.Log(new LogMessageEventArgs(MessageLevel.Error, $"Pipeline \"{build.Pipeline_Name}\" could not be loaded: {pipeline.Error}"));
            return Task.FromResult("E");
        }
        var pevent = build.BuildStatus_Name == "Rejected" ? PipelineEvent.AfterBuildRejection : PipelineEvent.AfterPipelineCompletion;
        return RunStatementsAsync(pipeline.Pipeline, pevent, null, execution, log, cancellationToken);
    }

    /// <summary>Runs the statements of the pipeline's statement listeners of the event (those of the stage, when one is named) as one plan in the execution.</summary>
    private static async Task<string> RunStatementsAsync(Pipeline pipeline, PipelineEvent pevent, string stageName, Executions_Extended execution, ScopedExecutionLog log, CancellationToken cancellationToken)
    {
        var statements = pipeline.EventListeners.OfType<RunStatementEventListener>()
            .Where(l => l.Event == pevent && (stageName == null || l.PipelineStageNames.Count == 0 || l.PipelineStageNames.Contains(stageName, StringComparer.OrdinalIgnoreCase)))
            .Select(l => l.ToStatement()).ToList();
        if (statements.Count == 0)
            return "S";
        using var host = new PlanExecutionHost(execution, log);
        var status = await host.RunAsync(new ScopedStatementBlock(statements), cancellationToken).ConfigureAwait(false);
        return status == ExecutionStatus.Normal ? "S" : status == ExecutionStatus.Warning ? "W" : "E";
    }

    /// <summary>The servers a target deploys to when its plan names none (its servers, its environment's, or those of its roles in its environment), or an empty list when the plan runs with no server.</summary>
    public static IList<string> GetTargetServers(Executions_Extended execution)
    {
        if (execution.PipelineStageDeploymentExecution_Id == null || execution.PipelineStageTarget_Index == null)
            return [];
        var (_, stage, _) = GetStage(execution);
        var target = stage?.Targets.ElementAtOrDefault(execution.PipelineStageTarget_Index.Value);
        return target?.DefaultServerContext switch
        {
            DefaultTargetServerContext.Specific => target.ServerNames,
            DefaultTargetServerContext.AllInEnvironment when execution.Environment_Id != null
                => DB.Environments_GetEnvironment(execution.Environment_Id).Servers.Select(s => s.Server_Name).ToList(),
            DefaultTargetServerContext.RolesAndEnvironment => DB.ServerRoles_GetServerRoles().Where(r => target.ServerRoleNames.Contains(r.ServerRole_Name, StringComparer.OrdinalIgnoreCase))
                .SelectMany(r => DB.Servers_SearchServers(r.ServerRole_Id, execution.Environment_Id).Servers).Select(s => s.Server_Name).Distinct().ToList(),
            _ => []
        };
    }

    /// <summary>The deploy variables of the execution's pipeline in its stage, the pipeline's before the stage's (so the stage's take precedence); none outside a stage.</summary>
    public static IEnumerable<IRuntimeVariable> GetDeployVariables(Executions_Extended execution)
    {
        var (pipeline, stage, _) = execution.Build_Id == null || execution.PipelineStage_Name == null ? default : GetStage(execution);
        return stage == null ? [] : pipeline.GetDeployVariables(stage.Name).OrderBy(v => v.PipelineStageNames.Count > 0)
            .Select(v => new BuildMasterVariable(v.Name, v.InitialValue, v.PipelineStageNames.Count > 0 ? BuildMasterVariableScope.PipelineStage : BuildMasterVariableScope.Pipeline, v.Sensitive))
            .Select(v => new RuntimeVariable(v.Name, v.Value)).ToList();
    }

    private static (Pipeline Pipeline, PipelineStage Stage, string Error) GetStage(Executions_Extended execution)
    {
        var build = DB.Builds_GetBuildById(execution.Build_Id);
        if (build?.Pipeline_Name == null)
            return (null, null, $"Build {execution.Build_Number} has no pipeline.");
        var pipeline = Pipeline.LoadFromRaft(build.Application_Id, build.Pipeline_Name);
        if (!pipeline.Valid)
            return (null, null, $"Pipeline \"{build.Pipeline_Name}\" could not be loaded: {pipeline.Error}");
        var stage = pipeline.Pipeline.TryGetStage(execution.PipelineStage_Name);
        return stage == null ? (null, null, $"Pipeline \"{build.Pipeline_Name}\" has no stage \"{execution.PipelineStage_Name}\".") : (pipeline.Pipeline, stage, null);
    }

    /// <summary>Waits for the execution to complete and returns its status; canceling the wait cancels it.</summary>
    private static async Task<string> WaitForExecutionAsync(int executionId, CancellationToken cancellationToken)
    {
        using (cancellationToken.Register(() => DB.Executions_CancelExecution(executionId)))
        {
            while (true)
            {
                var execution = DB.Executions_GetExecution(executionId);
                if (execution.ExecutionRunState_Code == "C")
                    return execution.ExecutionStatus_Code;
                // Not on the token: its own callback would end the wait first and drop the registration before it cancels the execution.
                await Task.Delay(500).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
