using System.Collections.Concurrent;
using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Execution.PriorityManager;
using Privobex.BuildMaster.Execution.ResourcePools;
using Privobex.BuildMaster.Execution.ServerAcquisitions;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.ManualExecutions;
using Privobex.BuildMaster.Rafts;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Runs the executions queued for this node (builds, deployments, event listener and trigger plans, manual and
/// general executions, change script deploys): each one begins, runs its plan through the plan engine (or its execution object),
/// writes its log, and ends with the status the run reached (a deployment target's end raises Execution Completed,
/// and Execution Failed when it failed). A running execution that is canceled is stopped.
/// </summary>
public sealed class ExecutionDispatcher : TaskRunner
{
    private readonly ConcurrentDictionary<int, RunningExecution> running = new();
    private bool cleanedUp;

    public ExecutionDispatcher(TimeSpan throttle) : base(TaskRunnerNames.ExecutionDispatcher, throttle)
    {
    }

    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        var nodeId = await ClusterNodeConfiguration.GetOrUpdateServiceId().ConfigureAwait(false);
        if (!this.cleanedUp)
        {
            // Executions this node left running when it stopped can't go on: they end in error.
            DB.Executions_ServiceStartCleanup(nodeId);
            this.cleanedUp = true;
        }

        foreach (var execution in DB.Executions_GetExecutionsToExecuteOrCancel(nodeId))
        {
            if (execution.ExecutionRunState_Code == "X")
            {
                if (this.running.TryGetValue(execution.Execution_Id, out var toCancel))
                    toCancel.Cancellation.Cancel();
                continue;
            }

            var run = new RunningExecution(CancellationTokenSource.CreateLinkedTokenSource(cancellationToken));
            if (!this.running.TryAdd(execution.Execution_Id, run))
                continue;

            this.BeginSubtask(execution.Execution_Id, $"Execution #{execution.Execution_Id} ({execution.Application_Name ?? execution.ExecutionType_Name ?? execution.Plan_Name})");
            run.Task = Task.Run(() => this.ExecuteAsync(execution, run.Cancellation.Token));
        }
    }

    /// <summary>The progress of a running execution, or null when this node does not run it.</summary>
    public ActiveExecutionStatus GetExecutionStatus(int executionId)
    {
        if (!this.running.TryGetValue(executionId, out var run))
            return null;
        return run.GetProgress?.Invoke() ?? new ActiveExecutionStatus();
    }

    /// <summary>Waits for the executions that are running (the service's stop cancels them).</summary>
    protected override Task StopAsync() => Task.WhenAll(this.running.Values.Select(r => r.Task ?? Task.CompletedTask));

    private async Task ExecuteAsync(Executions_Extended execution, CancellationToken cancellationToken)
    {
        var id = execution.Execution_Id;
        var run = this.running[id];
        try
        {
            DB.Executions_BeginExecution(id);
            string status;
            using (var log = ScopedExecutionLog.Create(id, "Execution"))
            {
                try
                {
                    await ExecutionPriorityManager.Instance.WaitAsync(id, log, cancellationToken).ConfigureAwait(false);
                    status = await this.RunExecutionAsync(execution, log, run, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    log.Log(new LogMessageEventArgs(MessageLevel.Error, "Execution was canceled."));
                    status = "E";
                }
                catch (Exception ex)
                {
                    log.Log(new LogMessageEventArgs(MessageLevel.Error, "Unhandled error: " + ex.Message, null, ex.ToString()));
                    status = "E";
                }
            }

            DB.Executions_CompleteExecution(id, status);
            // A deployment's target execution raises the events its listeners read by Execution_Id, as Execute-BuildMasterEventListener tells them.
            if (execution.PipelineStageDeploymentExecution_Id != null)
            {
                DB.Events_RaiseEvent(ExecutionCompleteEvent.EventCode, execution.Application_Id, id);
                if (status == "E")
                    DB.Events_RaiseEvent(ExecutionFailedEvent.EventCode, execution.Application_Id, id);
                API.RunExecuter(TaskRunnerNames.EventListenerDispatcher, null);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(MessageLevel.Error, $"Execution #{id} could not be run: {ex.Message}", "Service", ex.ToString(), ex);
            DB.Executions_CompleteExecution(id, "E");
        }
        finally
        {
            ExecutionPriorityManager.Instance.ExecutionFinished(id);
            // Servers the plan acquired (Acquire-Server) go back to their pools when it ends.
            ResourcePoolManager.Instance.ReleaseAllForExecution(id);
            ServerAcquisitionManager.Instance.ReleaseAllForExecution(id);
            this.EndSubtask(id);
            this.running.TryRemove(id, out _);
            run.Cancellation.Dispose();
        }
    }

    /// <summary>Runs the execution's work and returns its status code: S, W or E.</summary>
    private async Task<string> RunExecutionAsync(Executions_Extended execution, ScopedExecutionLog log, RunningExecution run, CancellationToken cancellationToken)
    {
        switch (execution.ExecutionMode_Code)
        {
            case "M":
                return await RunManualExecutionAsync(execution, log, run, cancellationToken).ConfigureAwait(false);

            case "E":
                // The plan runs in the context of the application, release and build its event occurrence names.
                var occurrence = DB.Executions_GetEventListenerExecution(execution.Execution_Id);
                (execution.Application_Id, execution.Release_Id, execution.Build_Id) = (occurrence?.Application_Id, occurrence?.Release_Id, occurrence?.Build_Id);
                return await RunPlanAsync(execution, PrivobexLib.UTF8Encoding.GetString(execution.PlanText_Bytes ?? []), log, run, cancellationToken).ConfigureAwait(false);

            case "H":
            case "B":
            case "T":
                var planText = GetPlanText(execution);
                if (planText == null)
                {
                    log.Log(new LogMessageEventArgs(MessageLevel.Error, $"Plan \"{execution.Plan_Name}\" was not found."));
                    return "E";
                }
                return await RunPlanAsync(execution, planText, log, run, cancellationToken).ConfigureAwait(false);

            case "S":
                return await StageDeployment.RunAsync(execution, log, this.Trigger, cancellationToken).ConfigureAwait(false);

            case "P":
                return await StageDeployment.RunCompletionAsync(execution, log, cancellationToken).ConfigureAwait(false);

            case "D":
                return await RunChangeScriptsAsync(execution, log, cancellationToken).ConfigureAwait(false);

            case "R":
                return await RetentionPolicyExecution.ExecuteAsync(execution.RetentionPolicy_Id, execution.Simulation_Indicator == YNIndicator.Yes, log, cancellationToken).ConfigureAwait(false);

            default:
                log.Log(new LogMessageEventArgs(MessageLevel.Error, $"Executions of mode \"{execution.ExecutionMode_Code}\" are not run by this service."));
                return "E";
        }
    }

    private static async Task<string> RunPlanAsync(Executions_Extended execution, string planText, ScopedExecutionLog log, RunningExecution run, CancellationToken cancellationToken)
    {
        var compiled = Compiler.CompileText(planText);
        if (compiled.Script == null)
        {
            foreach (var error in compiled.Errors)
                log.Log(new LogMessageEventArgs(MessageLevel.Error, "Plan error: " + error));
            return "E";
        }

        // The execution's server, else the servers of the pipeline target it deploys (the plan runs for each in turn), else none.
        IList<string> servers = execution.Server_Id != null
            ? [DB.Servers_GetServer(execution.Server_Id).Servers.FirstOrDefault()?.Server_Name]
            : StageDeployment.GetTargetServers(execution);
        var status = ExecutionStatus.Normal;
        foreach (var server in servers.DefaultIfEmpty())
        {
            using var host = new PlanExecutionHost(execution, log) { DefaultServerName = server };
            run.GetProgress = host.GetProgress;
            var serverStatus = await host.RunAsync(compiled.Script, cancellationToken).ConfigureAwait(false);
            if (serverStatus > status)
                status = serverStatus;
            if (status >= ExecutionStatus.Error)
                break;
        }
        return status switch
        {
            ExecutionStatus.Normal => "S",
            ExecutionStatus.Warning => "W",
            _ => "E"
        };
    }

    private static async Task<string> RunManualExecutionAsync(Executions_Extended execution, ScopedExecutionLog log, RunningExecution run, CancellationToken cancellationToken)
    {
        var job = Persistence.DeserializeFromPersistedObjectXml<object>(execution.Execution_Configuration, true);
        var context = new GeneralExecutionContext(execution.Execution_Id, log, cancellationToken);
        switch (job)
        {
            case GeneralExecution general:
                run.GetProgress = general.GetProgress;
                await general.ExecuteAsync(context).ConfigureAwait(false);
                break;
            case ManualExecution manual:
                run.GetProgress = manual.GetProgress;
                await manual.ExecuteAsync(context).ConfigureAwait(false);
                break;
            default:
                log.Log(new LogMessageEventArgs(MessageLevel.Error, $"\"{execution.ExecutionType_Name}\" is not an execution this service can run."));
                return "E";
        }

        // The job's own log says how it went: an error it logged fails the execution.
        return StatusFromLog(execution.Execution_Id);
    }

    /// <summary>
    /// Runs the change script a deploy from the change script pages queued (DatabaseChangeScripts_CreateExecution)
    /// on its connection's server; the job sets the database up first and skips a script the database has recorded.
    /// </summary>
    private static async Task<string> RunChangeScriptsAsync(Executions_Extended execution, ScopedExecutionLog log, CancellationToken cancellationToken)
    {
        var queued = DB.DatabaseChangeScripts_GetExecution(execution.Execution_Id);
        var connection = DB.DatabaseConnections_GetConnection(queued.Provider_Id);
        var script = DB.DatabaseChangeScripts_GetChangeScript(queued.Script_Id);
        var job = new DatabaseConnections.ExecuteChangeScriptsJob
        {
            Provider = Persistence.DeserializeFromPersistedObjectXml<Privobex.Extensibility.DatabaseConnections.DatabaseConnection>(connection.DatabaseConnection_Configuration, true),
            InitializeDatabase = true,
            ChangeScripts = [new() { Script_Id = script.Script_Id, Script_Name = script.Script_Name, Script_Text = script.Script_Text, Numeric_Release_Number = script.Numeric_Release_Number, Script_Guid = script.Script_Guid }]
        };
        job.MessageLogged += (s, e) => log.Log(e);
        using var agent = Extensibility.Agents.BuildMasterAgent.Create(connection.ExecuteOn_Server_Id.Value);
        await (await agent.GetServiceAsync<Privobex.Agents.IRemoteJobExecuter>().ConfigureAwait(false)).ExecuteJobAsync(job, cancellationToken).ConfigureAwait(false);

        return StatusFromLog(execution.Execution_Id);
    }

    /// <summary>The status the execution's log gives it: an error fails it, a warning warns.</summary>
    private static string StatusFromLog(int executionId)
    {
        var highest = DB.Executions_GetExecutionLogScopes(executionId).Max(s => s.HighestLogEntry_Level) ?? 0;
        return highest >= (int)MessageLevel.Error ? "E" : highest >= (int)MessageLevel.Warning ? "W" : "S";
    }

    /// <summary>The text of the plan the execution names ("name" in its application, or "scope::name"), or null when there is none.</summary>
    private static string GetPlanText(Executions_Extended execution)
    {
        if (RaftItemId.TryParse(RaftItemType.Plan, execution.Application_Id, execution.Plan_Name) == null)
            return null;
        var plan = RaftItems.GetItem(RaftItemType.Plan, execution.Application_Id, execution.Plan_Name);
        return plan.Exists ? plan.Item.ReadAllText() : null;
    }

    private sealed class RunningExecution(CancellationTokenSource cancellation)
    {
        public CancellationTokenSource Cancellation { get; } = cancellation;
        public Task Task { get; set; }
        public Func<ActiveExecutionStatus> GetProgress { get; set; }
    }
}
