using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.Data;

#nullable enable

namespace Privobex.BuildMaster.DataModels;

/// <summary>
/// Lazily loads a build and its pipeline; each value is read at most once per instance and then
/// cached. A build is created in a release, promoted to a stage of its pipeline, and the stage's
/// deployment queued for the service (the same Builds_PromoteBuild and
/// Executions_CreatePipelineStageDeploymentExecution the service's automatic promotion runs).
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
    /// Creates a build of the release (none when releaseNumber is null) with the given number (the next one
    /// when null), on the given pipeline (the release's when null), with the variables as build variables.
    /// </summary>
    public static async Task<BuildModel> CreateBuildAsync(int applicationId, string? releaseNumber, string? buildNumber, string? pipelineId, IDictionary<string, string>? variables, Context? db)
    {
        var context = db ?? Context.Default;
        int? releaseId = null;
        if (releaseNumber != null)
        {
            var release = await context.Releases_GetReleaseSlimAsync(applicationId, releaseNumber).ConfigureAwait(false)
                ?? throw new ArgumentException($"Release {releaseNumber} was not found.");
            releaseId = release.Release_Id;
            pipelineId ??= release.Pipeline_Name;
        }

        var buildId = await context.Builds_CreateBuildAsync(applicationId, releaseId, buildNumber, ToEntries(variables), pipelineId, null, null).ConfigureAwait(false);
        return new BuildModel(buildId!.Value, db);
    }

    /// <summary>
    /// Whether the build may be promoted to the stage: it must be active, the stage must be in its pipeline,
    /// and where the pipeline enforces the stage sequence, the stage before it must have completed.
    /// </summary>
    public async Task<AnnotatedBool> CanPromoteAsync(string stageName)
    {
        if (this.Build.BuildStatus_Name != Domains.BuildStatus.Active)
            return new AnnotatedBool($"The build is {this.Build.BuildStatus_Name}.");
        var pipeline = this.Pipeline;
        if (pipeline == null)
            return new AnnotatedBool($"Pipeline \"{this.Build.Pipeline_Name}\" could not be loaded.");
        var stage = pipeline.TryGetStage(stageName);
        if (stage == null)
            return new AnnotatedBool($"Pipeline \"{pipeline.Name}\" has no stage \"{stageName}\".");

        var index = pipeline.Stages.IndexOf(stage);
        if (pipeline.EnforceStageSequence && index > 0)
        {
            var previous = pipeline.Stages[index - 1].Name;
            var promotions = await this.Db.Builds_GetPromotionsAsync(this.BuildId).ConfigureAwait(false);
            if (!promotions.Any(p => string.Equals(p.PipelineStage_Name, previous, StringComparison.OrdinalIgnoreCase) && p.PromotionStatus_Name == Domains.PromotionStatus.Completed))
                return new AnnotatedBool($"The build has not completed stage \"{previous}\".");
        }

        return true;
    }

    /// <summary>
    /// Promotes the build to the stage and returns the promotion's id.
    /// </summary>
    public async Task<int> PromoteBuildAsync(string stageName, string? comments = null, bool force = false)
    {
        var promotionId = await this.Db.Builds_PromoteBuildAsync(this.BuildId, comments, force ? YNIndicator.Yes : YNIndicator.No, stageName).ConfigureAwait(false);
        return promotionId!.Value;
    }

    /// <summary>
    /// Queues the deployment of the promotion's stage (at startDate, or now) with the given deployment
    /// variables, has the service's dispatcher look for it, and returns the execution's id.
    /// </summary>
    public async Task<int> DeployBuildAsync(int promotionId, IDictionary<string, string>? variables = null, DateTime? startDate = null)
    {
        var executionId = await this.Db.Executions_CreatePipelineStageDeploymentExecutionAsync(promotionId, startDate, ToEntries(variables), null, null).ConfigureAwait(false);
        API.RunExecuter("Execution Dispatcher", null);
        return executionId!.Value;
    }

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

    private static List<DeploymentVariableEntry> ToEntries(IDictionary<string, string>? variables)
    {
        return (variables ?? new Dictionary<string, string>())
            .Select(v => new DeploymentVariableEntry
            {
                Variable_Name = v.Key,
                ValueType_Code = "S", // Domains.VariableValueType.Scalar
                Variable_Value = PrivobexLib.UTF8Encoding.GetBytes(v.Value ?? string.Empty),
                Sensitive_Indicator = YNIndicator.No,
                EvaluateVariables_Indicator = YNIndicator.No
            })
            .ToList();
    }
}

