using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Security;
using Privobex.UPack;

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
    private readonly Lazy<Outputs.Builds_GetBuildOverview> overview;
    private readonly Lazy<ReleaseModel?> release;
    private readonly Lazy<IReadOnlyList<BuildTestResults_TestGroupResults>> testGroupResults;
    private readonly Lazy<IReadOnlyList<BuildOutputs>> outputs;

    public BuildModel(int buildId, Context? externalDbContext = null)
    {
        this.db = externalDbContext;
        this.BuildId = buildId;
        this.build = new Lazy<Builds_Extended>(() => this.Db.Builds_GetBuildById(this.BuildId) ?? throw new ArgumentException($"Build {buildId} not found.", nameof(buildId)));
        this.pipeline = new(() => PipelineCache.GetPipeline(new(this.Build.Application_Id), this.Build.Pipeline_Name));
        (this.overview, this.release, this.testGroupResults, this.outputs) = this.CreateLoads();
    }
    public BuildModel(Builds_Extended build, Context? externalDbContext = null)
    {
        ArgumentNullException.ThrowIfNull(build);

        this.db = externalDbContext;
        this.BuildId = build.Build_Id;
        this.build = new Lazy<Builds_Extended>(() => build);
        this.pipeline = new(() => PipelineCache.GetPipeline(new(this.Build.Application_Id), this.Build.Pipeline_Name));
        (this.overview, this.release, this.testGroupResults, this.outputs) = this.CreateLoads();
    }

    public int BuildId { get; }
    public Builds_Extended Build => this.build.Value;
    public Pipeline? Pipeline => this.pipeline.Value.Pipeline;
    public PipelineLoadResults PipelineLoadResults => this.pipeline.Value;
    /// <summary>The build's release, or null for a build made outside a release.</summary>
    public ReleaseModel? ReleaseModel => this.release.Value;
    /// <summary>The build's promotions, oldest first.</summary>
    public IReadOnlyList<BuildPromotions_Extended> BuildPromotions => AsReadOnly(this.overview.Value.BuildPromotions_Extended);
    /// <summary>Promotions scheduled for stages the build has not been promoted to yet.</summary>
    public IReadOnlyList<BuildPromotionsScheduled_Extended> ScheduledBuildPromotions => AsReadOnly(this.overview.Value.BuildPromotionsScheduled_Extended);
    public IReadOnlyList<PipelineStageDeploymentExecutions_Extended> StageExecutions => AsReadOnly(this.overview.Value.PipelineStageDeploymentExecutions_Extended);
    /// <summary>The build's target executions, newest first.</summary>
    public IReadOnlyList<PipelineStageTargetExecutions_Extended> TargetExecutions => AsReadOnly(this.overview.Value.PipelineStageTargetExecutions_Extended);
    public IReadOnlyList<BuildArtifacts_Extended> BuildArtifacts => AsReadOnly(this.overview.Value.BuildArtifacts_Extended);
    public IReadOnlyList<Packages_Extended> Packages => AsReadOnly(this.overview.Value.Packages_Extended);
    public IReadOnlyList<Containers_Extended> Containers => AsReadOnly(this.overview.Value.Containers_Extended);
    public IReadOnlyList<BuildVariables> BuildVariables => AsReadOnly(this.overview.Value.BuildVariables);
    public IReadOnlyList<BuildApprovalsReceived_Extended> BuildApprovalsReceived => AsReadOnly(this.overview.Value.BuildApprovalsReceived_Extended);
    /// <summary>The results of the build's test groups.</summary>
    public IReadOnlyList<BuildTestResults_TestGroupResults> TestGroupResults => this.testGroupResults.Value;
    /// <summary>The reports the build's executions published.</summary>
    public IReadOnlyList<BuildOutputs> BuildOutpus => this.outputs.Value;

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
    /// <see cref="CreateBuildAsync"/> for the create page, inside the caller's transaction when db has begun one.
    /// </summary>
    public static BuildModel CreateBuild(int applicationId, string? releaseNumber, string? buildNumber, string? pipelineId, IDictionary<string, string>? variables, Context? db)
        => CreateBuildAsync(applicationId, releaseNumber, buildNumber, pipelineId, variables, db).GetAwaiter().GetResult();

    /// <summary>
    /// Whether the build may be promoted to the stage: it must be active, the stage must be in its pipeline,
    /// where the pipeline enforces the stage sequence, the stage before it must have completed, its approvals
    /// must be received, and now must fall in one of its deployment windows (a forced promotion skips this).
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

        var approvals = await this.GetApprovalStatusAsync(stage).ConfigureAwait(false);
        if (!approvals.AreAllApprovalsReceived)
            return new AnnotatedBool(approvals.AutomatedChecks.FirstOrDefault(c => c.State == PromotionRequirementState.Unsatisfied)?.Description.ToString() ?? $"Not every approval of stage \"{stage.Name}\" has been received.");
        if (!this.GetDeploymentWindowStatus(stage).IsEligible)
            return new AnnotatedBool($"The current time is not within a deployment window of stage \"{stage.Name}\".");

        return true;
    }

    /// <summary>
    /// <see cref="CanPromoteAsync"/> for the pages: false with the reason when the build may not be promoted
    /// to the stage.
    /// </summary>
    public bool CanPromote(string stageName, out string? reason)
    {
        var result = this.CanPromoteAsync(stageName).GetAwaiter().GetResult();
        reason = result.FailureReason;
        return result.Success;
    }

    /// <summary>
    /// Whether the current user may deploy the build to the stage, as the promote page checks: promote builds of
    /// the application in each environment the stage's targets deploy to, or in the application when they name none.
    /// </summary>
    public bool CanPerformDeploy(string stageName)
    {
        var stage = this.Pipeline?.TryGetStage(stageName);
        if (stage == null)
            return false;

        var environments = this.overview.Value.Environments_Extended;
        var environmentIds = stage.Targets
            .Select(t => environments.FirstOrDefault(e => string.Equals(e.Environment_Name, t.EnvironmentName, StringComparison.OrdinalIgnoreCase))?.Environment_Id)
            .OfType<int>().ToList();
        return environmentIds.Count == 0
            ? WebUserContext.CanPerformTask(BuildMasterSecuredTask.PromoteBuild, applicationId: this.Build.Application_Id)
            : environmentIds.All(id => WebUserContext.CanPerformTask(BuildMasterSecuredTask.PromoteBuild, applicationId: this.Build.Application_Id, environmentId: id));
    }

    /// <summary>Whether the current user may deploy the build to the stage without its approvals.</summary>
    public bool CanPerformForce(string stageName) => this.CanPerformDeploy(stageName) && WebUserContext.CanPerformTask(BuildMasterSecuredTask.ForceBuild, applicationId: this.Build.Application_Id);

    /// <summary>The stage's approvals and automated checks, with what the build has received of them.</summary>
    public ApprovalStatus GetApprovalStatus(PipelineStage stage)
    {
        ArgumentNullException.ThrowIfNull(stage);
        return this.CreateApprovalStatus(stage, this.Db.Promotions_GetApprovalsReceived(this.BuildId, stage.Name).ToList());
    }

    public async Task<ApprovalStatus> GetApprovalStatusAsync(PipelineStage stage)
    {
        ArgumentNullException.ThrowIfNull(stage);
        var received = await this.Db.Promotions_GetApprovalsReceivedAsync(this.BuildId, stage.Name).ConfigureAwait(false);
        return this.CreateApprovalStatus(stage, received);
    }

    /// <summary>
    /// The stage's user approvals, then its group approvals, each with the approvals received for it; an
    /// approval is recorded with its requirement's index in this list.
    /// </summary>
    public IReadOnlyList<ManualApprovalStatus> GetManualApprovalStatus(PipelineStage stage)
    {
        ArgumentNullException.ThrowIfNull(stage);
        var received = this.BuildApprovalsReceived.Where(a => string.Equals(a.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase) && a.RequirementType_Code != AutomaticRequirementType).ToList();
        var users = stage.Gate.UserApprovals;
        return users.Select((u, i) => new ManualApprovalStatus(u, received.FirstOrDefault(a => a.Original_Requirement_Id == i)))
            .Concat(stage.Gate.GroupApprovals.Select((g, i) => new ManualApprovalStatus(g, received.Where(a => a.Original_Requirement_Id == users.Count + i))))
            .ToList();
    }

    /// <summary>Whether now, and the time a promotion to the stage is scheduled for, fall in the stage's deployment windows.</summary>
    public DeploymentWindowInfo GetDeploymentWindowStatus(PipelineStage stage)
    {
        ArgumentNullException.ThrowIfNull(stage);
        var scheduled = this.ScheduledBuildPromotions.FirstOrDefault(p => string.Equals(p.PipelineStage_Name, stage.Name, StringComparison.OrdinalIgnoreCase));
        return new DeploymentWindowInfo(stage.Gate.DeploymentWindows, stage.Name, scheduled?.PromoteOn_Date is DateTime promoteOn ? new DateTimeOffset(DateTime.SpecifyKind(promoteOn, DateTimeKind.Utc)) : null, DateTimeOffset.Now);
    }

    /// <summary>
    /// Attaches a version of a package from the named universal package source to the build (the latest
    /// when version is empty or "latest"), with its hash as the feed gives it, and returns the package's id.
    /// </summary>
    public async Task<int> AttachPackageAsync(string packageSource, string? packageName, string? version, int? executionId)
    {
        if (string.IsNullOrEmpty(packageName))
            throw new ArgumentNullException(nameof(packageName));

        var client = new DecrepitProGetClient(packageSource, new CredentialResolutionContext(this.Build.Application_Id, null));
        var id = UniversalPackageId.Parse(packageName);
        var package = string.IsNullOrEmpty(version) || string.Equals(version, "latest", StringComparison.OrdinalIgnoreCase)
            ? (await client.UpackFeed.ListPackageVersionsAsync(id, false, 1).ConfigureAwait(false)).FirstOrDefault()
            : await client.UpackFeed.GetPackageVersionAsync(id, UniversalPackageVersion.Parse(version)).ConfigureAwait(false);
        if (package == null)
            throw new InvalidOperationException($"Package {packageName} {version ?? "(latest)"} was not found in \"{packageSource}\".");

        var packageId = await this.Db.Packages_CreatePackageAsync(package.FullName.ToString(), packageSource, package.Version.ToString(), this.BuildId, executionId, package.SHA1?.ToByteArray(), Domains.PackageTypes.Universal).ConfigureAwait(false);
        return packageId!.Value;
    }

    /// <summary>
    /// Promotes the build to the stage and returns the promotion's id; the build becomes its release's furthest
    /// when the stage is not before the furthest build's in the pipeline. Where the stage does not allow several
    /// active builds, the release's other active builds in it are rejected.
    /// </summary>
    public async Task<int> PromoteBuildAsync(string stageName, string? comments = null, bool force = false)
    {
        var promotionId = await this.Db.Builds_PromoteBuildAsync(this.BuildId, comments, force ? YNIndicator.Yes : YNIndicator.No, stageName).ConfigureAwait(false);
        if (this.Build.Release_Id != null && this.Pipeline is { } pipeline && pipeline.Stages.IndexOf(stageName)
            >= pipeline.Stages.IndexOf((await this.Db.Releases_GetReleaseByIdAsync(this.Build.Release_Id).ConfigureAwait(false)).Furthest_PipelineStage_Name))
            await this.Db.Releases_SetFurthestBuildAsync(this.Build.Application_Id, this.Build.Release_Number, this.Build.Build_Number).ConfigureAwait(false);
        if (this.Build.Release_Id != null && this.Pipeline?.TryGetStage(stageName) is { AllowMultipleActiveBuilds: not true })
        {
            foreach (var earlier in await this.Db.Builds_GetBuildsAsync(this.Build.Application_Id, this.Build.Release_Number, Domains.BuildStatus.Active, null).ConfigureAwait(false))
            {
                if (earlier.Build_Id != this.BuildId && string.Equals(earlier.Latest_PipelineStage_Name, stageName, StringComparison.OrdinalIgnoreCase))
                    await this.Db.Builds_RejectBuildAsync(earlier.Build_Id, $"Build {this.Build.Build_Number} entered stage \"{stageName}\".").ConfigureAwait(false);
            }
        }
        return promotionId!.Value;
    }

    public int PromoteBuild(string stageName, string? comments = null, bool force = false) => this.PromoteBuildAsync(stageName, comments, force).GetAwaiter().GetResult();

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

    public int DeployBuild(int promotionId, IDictionary<string, string>? variables = null, DateTime? startDate = null) => this.DeployBuildAsync(promotionId, variables, startDate).GetAwaiter().GetResult();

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

    /// <summary>The code an automatic approval is recorded with; manual ones are recorded with other codes.</summary>
    private const string AutomaticRequirementType = "A";

    /// <summary>The loads every constructor sets up, each read at most once.</summary>
    private (Lazy<Outputs.Builds_GetBuildOverview>, Lazy<ReleaseModel?>, Lazy<IReadOnlyList<BuildTestResults_TestGroupResults>>, Lazy<IReadOnlyList<BuildOutputs>>) CreateLoads() => (
        new(() => this.Db.Builds_GetBuildOverview(this.BuildId)),
        new(() => this.Build.Release_Id is int releaseId ? new ReleaseModel(releaseId, this.db) : null),
        new(() => this.Db.BuildTestResults_GetTestGroupResultsForBuild(this.BuildId).ToList()),
        new(() => this.Db.BuildOutputs_GetOutputsForBuild(this.BuildId).ToList())
    );

    private static IReadOnlyList<T> AsReadOnly<T>(IList<T> list) => list as IReadOnlyList<T> ?? list.ToList();

    /// <summary>
    /// Each requirement of the stage's gate with what was received for it: a manual approval by its index in
    /// <see cref="GetManualApprovalStatus"/>, an automatic one by its index among the automatic approvals; the
    /// automated checks as the build's tests, its release's issues and its variables stand now.
    /// </summary>
    private ApprovalStatus CreateApprovalStatus(PipelineStage stage, IList<BuildApprovalsReceived_Extended> received)
    {
        var gate = stage.Gate;
        if (!gate.HasApprovals)
            return new ApprovalStatus(stage);

        var manual = received.Where(a => a.RequirementType_Code != AutomaticRequirementType).ToList();
        var users = gate.UserApprovals
            .Select((u, i) => new UserApprovalStatus(u, manual.Where(a => a.Original_Requirement_Id == i).Select(a => new UserApprovalReceived(a)).FirstOrDefault(), i))
            .ToList();
        var groups = gate.GroupApprovals
            .Select((g, i) => new GroupApprovalStatus(g, manual.Where(a => a.Original_Requirement_Id == users.Count + i).Select(a => new UserApprovalReceived(a)), users.Count + i))
            .ToList();
        var automatic = gate.AutomaticApprovals
            .Select((r, i) => new AutomaticApprovalStatus(r, received.FirstOrDefault(a => a.RequirementType_Code == AutomaticRequirementType && a.Original_Requirement_Id == i), i))
            .ToList();

        return new ApprovalStatus(stage, users, groups, automatic, this.GetAutomatedChecks(gate.AutomatedChecks));
    }

    private List<AutomatedChecksStatus> GetAutomatedChecks(AutomatedChecks checks)
    {
        var results = new List<AutomatedChecksStatus>();
        if (checks.Tests != UnitTestRequirements.NotRequired)
        {
            // AllPassing also fails on a build that ran no tests.
            var groups = this.TestGroupResults;
            var passed = groups.All(g => g.Passed_Tests == g.Total_Tests) && (groups.Count > 0 || checks.Tests == UnitTestRequirements.AllPassingOrInclusive);
            results.Add(new AutomatedChecksStatus(passed ? PromotionRequirementState.Satisfied : PromotionRequirementState.Unsatisfied, passed ? "All tests passed" : "Not all tests passed"));
        }

        if (checks.Issues.Closed || checks.Issues.Statuses.Count > 0)
        {
            var issues = this.Build.Release_Id == null ? [] : this.Db.Issues_GetIssues(this.Build.Application_Id, this.Build.Release_Id).ToList();
            var open = issues.Count(i => checks.Issues.Statuses.Count > 0
                ? !checks.Issues.Statuses.Contains(i.IssueTracker_IssueStatus_Text, StringComparer.OrdinalIgnoreCase)
                : !(bool)i.Closed_Indicator);
            var description = checks.Issues.Statuses.Count > 0 ? "in status " + string.Join(", ", checks.Issues.Statuses) : "closed";
            results.Add(new AutomatedChecksStatus(open == 0 ? PromotionRequirementState.Satisfied : PromotionRequirementState.Unsatisfied, open == 0 ? "All issues " + description : $"{open} of {issues.Count} issues not " + description));
        }

        if (!string.IsNullOrEmpty(checks.Variables))
        {
            // one "name=value" a line; the variable is evaluated in the build's context
            var context = new BuildMasterVariableEvaluationContext(new SimpleBuildMasterContext(null, this.Build.Application_Id, null, this.Build.Latest_Execution_Id, null, null, this.Build.Latest_Promotion_Id, null, this.Build.Release_Id, this.BuildId));
            foreach (var line in checks.Variables.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(['='], 2);
                var name = parts[0].Trim().TrimStart('$');
                var expected = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                var actual = context.TryGetVariableValue(new Privobex.ExecutionEngine.RuntimeVariableName(name, Privobex.ExecutionEngine.RuntimeValueType.Scalar))?.ToString();
                var met = string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase);
                results.Add(new AutomatedChecksStatus(met ? PromotionRequirementState.Satisfied : PromotionRequirementState.Unsatisfied, $"${name} is {(met ? "" : "not ")}{expected}"));
            }
        }

        return results;
    }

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

