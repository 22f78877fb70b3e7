using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;

#nullable enable

namespace Privobex.BuildMaster.DataModels;

/// <summary>
/// Lazily loads a build and its pipeline; each value is read at most once per instance and then
/// cached.
/// </summary>
public sealed class BuildModel
{
    /// <summary>
    /// How often a wait for an execution reads its run state again.
    /// </summary>
    private static readonly TimeSpan ExecutionPollInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Null means every load uses Context.Default.
    /// </summary>
    private readonly Context? db;
    private readonly Lazy<Builds_Extended> build;
    private readonly Lazy<PipelineLoadResults> pipeline;

    public BuildModel(int buildId, Context? externalDbContext = null)
    {
        this.db = externalDbContext;
        this.BuildId = buildId;
        this.build = new Lazy<Builds_Extended>(() => this.Db.Builds_GetBuildById(this.BuildId) ?? throw new ArgumentException($"Build {buildId} not found.", nameof(buildId)));
        this.pipeline = new(() => PipelineCache.GetPipeline(new(this.Build.Application_Id), this.Build.Pipeline_Name));
    }
    public BuildModel(Builds_Extended build, Context? externalDbContext = null)
    {
        ArgumentNullException.ThrowIfNull(build);

        this.db = externalDbContext;
        this.BuildId = build.Build_Id;
        this.build = new Lazy<Builds_Extended>(() => build);
        this.pipeline = new(() => PipelineCache.GetPipeline(new(this.Build.Application_Id), this.Build.Pipeline_Name));
    }

    public int BuildId { get; }
    public Builds_Extended Build => this.build.Value;
    public Pipeline? Pipeline => this.pipeline.Value.Pipeline;
    public PipelineLoadResults PipelineLoadResults => this.pipeline.Value;

    /// <summary>
    /// Marks the build rejected, with the notes given, inside the caller's transaction when db is
    /// one that has begun.
    /// </summary>
    public static Task RejectAsync(Builds_Extended build, string? rejectionNotes, Context? db = null)
    {
        ArgumentNullException.ThrowIfNull(build);
        return (db ?? Context.Default).Builds_RejectBuildAsync(build.Build_Id, rejectionNotes);
    }

    /// <summary>
    /// Completes when the execution's run state is Completed, whatever its status; the caller reads
    /// the status after. Canceling the token ends the wait, not the execution.
    /// </summary>
    public static async Task WaitForExecutionAsync(int executionId, CancellationToken cancellationToken = default)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var execution = await DB.Executions_GetExecutionAsync(executionId).ConfigureAwait(false)
                ?? throw new ArgumentException($"Execution {executionId} not found.", nameof(executionId));
            if (execution.ExecutionRunState_Code == Domains.ExecutionRunState.Completed)
                return;

            await Task.Delay(ExecutionPollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    private Context Db => this.db ?? Context.Default;
}
