using Privobex.BuildMaster.ClusterManagement;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Messaging;
using Privobex.BuildMaster.Windows.ServiceApplication.Issues;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// The service: registers this node, starts its runners, and answers the web application's messages (in process, or through the node message table: run a
/// runner now, runner and execution status, reload extensions, restart) until it is stopped.
/// </summary>
public sealed class ServiceHost
{
    private readonly CancellationTokenSource stop = new();
    private Task[] loops = [];
    private DatabaseMessageQueue messageQueue;
    private ServiceLogForwarder logForwarder;

    /// <summary>The runners at the throttles the configuration sets (Service.PlanExecuterThrottle; -1 disables executions).</summary>
    public ServiceHost() : this(BuildMasterConfig.Service.PlanExecuterThrottle < 0 ? null : TimeSpan.FromSeconds(BuildMasterConfig.Service.PlanExecuterThrottle))
    {
    }
    public ServiceHost(TimeSpan? executionDispatcherThrottle)
    {
        var runners = new List<TaskRunner>
        {
            new ScheduledBuildDispatcher(),
            new RetentionPolicyDispatcher(() => this.ExecutionDispatcher?.Trigger()),
            new ServerChecker(m => this.messageQueue?.BroadcastMessage(m, "W")),
            new SystemExecutionCleanup(),
            new ScheduledPromotionDispatcher()
        };
        // The runners whose throttle the configuration sets (seconds; -1 disables them).
        if (BuildMasterConfig.Service.EventListenerThrottle >= 0)
            runners.Add(new EventListenerDispatcher(TimeSpan.FromSeconds(BuildMasterConfig.Service.EventListenerThrottle)));
        if (BuildMasterConfig.Service.PromotionRequirementVerifierThrottle >= 0)
            runners.Add(this.PipelineStageValidator = new PipelineStageValidator(TimeSpan.FromSeconds(BuildMasterConfig.Service.PromotionRequirementVerifierThrottle)));
        if (BuildMasterConfig.Service.ResourceMonitorThrottle >= 0)
            runners.Add(new ResourceMonitorDispatcher(TimeSpan.FromSeconds(BuildMasterConfig.Service.ResourceMonitorThrottle)));
        if (executionDispatcherThrottle != null)
        {
            this.ExecutionDispatcher = new ExecutionDispatcher(executionDispatcherThrottle.Value);
            runners.Insert(0, this.ExecutionDispatcher);
        }
        this.Runners = runners;
    }

    public ExecutionDispatcher ExecutionDispatcher { get; }
    public PipelineStageValidator PipelineStageValidator { get; }
    public IReadOnlyList<TaskRunner> Runners { get; }
    public int? NodeId { get; private set; }

    public async Task StartAsync()
    {
        this.NodeId = await ClusterNodeConfiguration.GetOrUpdateServiceId().ConfigureAwait(false);
        API.SetRunExecuterDelegate(this.RunExecuter);
        InternalMessageQueue.Instance.HandleServiceMessage = this.HandleMessageAsync;
        // The web application on other processes or nodes reaches the service through the node message table.
        this.messageQueue = new DatabaseMessageQueue(this.NodeId.Value, this.HandleMessageAsync);
        this.messageQueue.StartListening();
        this.logForwarder = new ServiceLogForwarder(this.messageQueue);
        Logger.AddMessenger(this.logForwarder);
        this.loops = this.Runners.Select(r => Task.Run(() => r.RunLoopAsync(this.stop.Token))).ToArray();
        Logger.Log(MessageLevel.Information, $"Service started on node {ClusterNodeConfiguration.NodeName} (#{this.NodeId}): {string.Join(", ", this.Runners.Select(r => r.TaskRunnerName))}.", "Service");
    }

    /// <summary>Stops the runners; running executions are canceled and end as failed.</summary>
    public async Task StopAsync()
    {
        API.SetRunExecuterDelegate(null);
        InternalMessageQueue.Instance.HandleServiceMessage = null;
        if (this.logForwarder != null)
            Logger.RemoveMessenger(this.logForwarder);
        this.messageQueue?.Dispose();
        this.stop.Cancel();
        await Task.WhenAll(this.loops).ConfigureAwait(false);
        Logger.Log(MessageLevel.Information, "Service stopped.", "Service");
    }

    /// <summary>Runs the named runner now (its throttle wait ends); an unknown name does nothing.</summary>
    public void RunExecuter(string name, object arguments)
    {
        // The trigger pages name a repository monitor to run now; the scheduled jobs' dispatcher runs it.
        if (name == TaskRunnerNames.ScmTriggerDispatcher && arguments is int repositoryMonitorId)
            this.Runners.OfType<ResourceMonitorDispatcher>().FirstOrDefault()?.RunNow(repositoryMonitorId);
        foreach (var runner in this.Runners.Where(r => string.Equals(r.TaskRunnerName, name, StringComparison.OrdinalIgnoreCase)))
            runner.Trigger();
    }

    public Task<object> HandleMessageAsync(object message)
    {
        switch (message)
        {
            case RunExecuterMessage run:
                this.RunExecuter(run.Name, run.Arguments);
                break;
            case GetExecuterStatusMessage:
                return Task.FromResult<object>(this.Runners.Select(r => r.GetStatus()).ToArray());
            case GetExecutionStatusMessage status:
                return Task.FromResult<object>(this.ExecutionDispatcher?.GetExecutionStatus(status.ExecutionId));
            case EnableServiceLoggingMessage:
                this.logForwarder?.Enable();
                break;
            case RunIssueSourceExecutionMessage issues:
                // Queued as the web application's refresh page queues it; the execution dispatcher runs it.
                DB.Executions_CreateManualExecution(
                    "Issue Source Refresh",
                    Persistence.SerializeToPersistedObjectXml(new IssueSourceExecution { IssueSourceId = issues.IssueSourceId, ApplicationId = issues.ApplicationId, ReleaseId = issues.ReleaseId })
                );
                this.ExecutionDispatcher?.Trigger();
                break;
            case RunPromotionRequirementVerifierExecuterMessage verify:
                this.PipelineStageValidator?.Verify(verify.BuildId);
                break;
            case ReloadExtensionsMessage:
                ExtensionsManager.Reload();
                break;
            case ReapplyConfigurationMessage:
                Pipelines.PipelineCache.InvalidateAll();
                break;
            case RestartServiceMessage:
                RestartMan.RestartProcess();
                break;
        }
        return Task.FromResult<object>(null);
    }
}
