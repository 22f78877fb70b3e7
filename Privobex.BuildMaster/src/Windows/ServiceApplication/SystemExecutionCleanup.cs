using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Purges completed system executions (retention policy, build trigger, event listener, manual and general)
/// beyond the number Retention.KeepLastSystemExecutionCount keeps, and node messages no node read within a day.
/// </summary>
public sealed class SystemExecutionCleanup : TaskRunner
{
    public SystemExecutionCleanup() : base(TaskRunnerNames.SystemExecutionPurge, TimeSpan.FromHours(1))
    {
    }

    public override Task RunAsync(CancellationToken cancellationToken)
    {
        DB.Executions_PurgeSystemExecutions(BuildMasterConfig.Retention.KeepLastSystemExecutionCount);
        DB.NodeMessages_PurgeMessages(DateTime.UtcNow.AddDays(-1));
        return Task.CompletedTask;
    }
}
