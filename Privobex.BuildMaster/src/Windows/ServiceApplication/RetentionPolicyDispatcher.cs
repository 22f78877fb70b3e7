using Privobex.BuildMaster.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Queues a retention policy execution for each active policy once a day, inside the policy's purge window
/// (UTC minutes after midnight and a duration) when it has one; the execution dispatcher runs it.
/// </summary>
public sealed class RetentionPolicyDispatcher(Action runExecutions) : TaskRunner(TaskRunnerNames.RetentionPolicyDispatcher, TimeSpan.FromMinutes(15))
{
    public override Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        bool queued = false;
        foreach (var policy in DB.RetentionPolicies_GetRetentionPolicies(YNIndicator.No))
        {
            if (policy.PurgeWindow_Start_Minutes != null && policy.PurgeWindow_Duration_Minutes != null)
            {
                // A window that crosses midnight is still open early the next day.
                var sinceStart = ((int)now.TimeOfDay.TotalMinutes - policy.PurgeWindow_Start_Minutes.Value + 1440) % 1440;
                if (sinceStart >= policy.PurgeWindow_Duration_Minutes.Value)
                    continue;
            }

            var last = DB.RetentionPolicies_GetLastExecutionDate(policy.RetentionPolicy_Id);
            if (last != null && now - last.Value.ToUniversalTime() < TimeSpan.FromHours(23))
                continue;

            DB.Executions_CreateRetentionPolicyExecution(policy.RetentionPolicy_Id, YNIndicator.No);
            queued = true;
        }

        if (queued)
            runExecutions();
        return Task.CompletedTask;
    }
}
