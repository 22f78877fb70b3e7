using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Serialization;
using Quartz;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Runs the scheduled jobs among the automatic build triggers (a repository monitor whose monitor is the
/// Scheduled Job resource monitor, which watches nothing): when its cron expression falls due since its last
/// run (or since the service's previous pass), or when it is asked to run now, its plan runs as a build trigger execution for each application in its scope, or with no plan a build
/// is created in the latest active release of each of them (its application, its group's, or every one).
/// </summary>
public sealed class ResourceMonitorDispatcher(TimeSpan throttle) : TaskRunner(TaskRunnerNames.ResourceMonitor, throttle)
{
    private DateTimeOffset lastPass = DateTimeOffset.UtcNow;
    private readonly System.Collections.Concurrent.ConcurrentQueue<int> forced = new();

    /// <summary>Runs the job on the next pass whatever its schedule (the trigger pages' "run now").</summary>
    public void RunNow(int repositoryMonitorId)
    {
        this.forced.Enqueue(repositoryMonitorId);
        this.Trigger();
    }

    public override async Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        var since = this.lastPass;
        this.lastPass = now;
        var forced = new HashSet<int>();
        while (this.forced.TryDequeue(out var id))
            forced.Add(id);
        foreach (var job in DB.RepositoryMonitors_GetRepositoryMonitors(YNIndicator.No))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var lastRun = job.LastRun_Date is DateTime last ? new DateTimeOffset(DateTime.SpecifyKind(last, DateTimeKind.Utc)) : since;
                if (!Persistence.TryDeserializeFromPersistedObjectXml<ResourceMonitor>(job.RepositoryMonitor_Configuration, out _)
                    || !forced.Contains(job.RepositoryMonitor_Id) && !(new CronExpression(job.CronExpression_Text).GetNextValidTimeAfter(lastRun > since ? lastRun : since) <= now))
                    continue;

                DB.RepositoryMonitors_RecordRun(job.RepositoryMonitor_Id);
                var applications = job.Application_Id != null ? [job.Application_Id.Value]
                    : ApplicationCache.GetApplications().Where(a => job.ApplicationGroup_Id == null || a.ApplicationGroup_Id == job.ApplicationGroup_Id).Select(a => a.Application_Id).ToList();
                foreach (var applicationId in applications)
                {
                    if (job.Plan_Name != null)
                    {
                        DB.Executions_CreateBuildTriggerExecution(job.Plan_Name, applicationId, job.RepositoryMonitor_Id);
                        API.RunExecuter(TaskRunnerNames.ExecutionDispatcher, null);
                        continue;
                    }

                    var release = DB.Releases_GetReleasesSlim(applicationId, Domains.ReleaseStatus.Active).OrderByDescending(r => r.Release_Sequence).FirstOrDefault();
                    if (release != null)
                        await BuildModel.CreateBuildAsync(applicationId, release.Release_Number, null, null, null, null).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, $"Scheduled job \"{job.RepositoryMonitor_Name}\" failed: {ex.Message}", "Service", ex.ToString(), ex);
            }
        }
    }
}
