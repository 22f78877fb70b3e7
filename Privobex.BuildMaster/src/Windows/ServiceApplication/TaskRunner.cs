using System.Collections.Concurrent;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// One of the service's background runners (the names in <see cref="TaskRunnerNames"/>): its work runs every
/// throttle interval, or at once when <see cref="Trigger"/> is called (RunExecuter messages, API.RunExecuter).
/// </summary>
public abstract class TaskRunner
{
    private readonly SemaphoreSlim wake = new(0);
    private readonly ConcurrentDictionary<int, TaskRunnerSubtask> subtasks = new();

    protected TaskRunner(string name, TimeSpan throttle)
    {
        this.TaskRunnerName = name;
        this.Throttle = throttle;
    }

    public string TaskRunnerName { get; }
    public TimeSpan Throttle { get; }
    public DateTimeOffset? LastRunTime { get; private set; }
    public DateTimeOffset? NextRunTime { get; private set; }
    public IEnumerable<TaskRunnerSubtask> Subtasks => this.subtasks.Values.OrderBy(t => t.Id).ToList();

    public void Trigger() => this.wake.Release();

    public TaskRunnerStatus GetStatus() => new()
    {
        TaskRunnerName = this.TaskRunnerName,
        LastRunTime = this.LastRunTime,
        NextRunTime = this.NextRunTime,
        Subtasks = [.. this.Subtasks]
    };

    /// <summary>Runs the work until <paramref name="cancellationToken"/> is canceled; a failed run is logged and the next one comes at its time.</summary>
    public async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            this.LastRunTime = DateTimeOffset.UtcNow;
            try
            {
                await this.RunAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, $"{this.TaskRunnerName} failed: {ex.Message}", "Service", ex.ToString(), ex);
            }

            this.NextRunTime = DateTimeOffset.UtcNow + this.Throttle;
            try
            {
                await this.wake.WaitAsync(this.Throttle, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }

        await this.StopAsync().ConfigureAwait(false);
    }

    /// <summary>One pass of the runner's work.</summary>
    public abstract Task RunAsync(CancellationToken cancellationToken);

    /// <summary>Waits for work the runner started and did not finish in <see cref="RunAsync"/>.</summary>
    protected virtual Task StopAsync() => Task.CompletedTask;

    protected void BeginSubtask(int id, string description) => this.subtasks[id] = new TaskRunnerSubtask { Id = id, StartTime = DateTimeOffset.UtcNow, Description = description };
    protected void EndSubtask(int id) => this.subtasks.TryRemove(id, out _);
}
