using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.RaftRepositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#nullable enable

namespace Privobex.BuildMaster.Pipelines;

#region PipelineLoadResults

/// <summary>
/// Wrapper around <see cref="RaftItemLoadResults"/> with <see cref="Item"/> typed to <see cref="Pipeline"/>
/// </summary>
public readonly struct PipelineLoadResults
{
    /// <summary>
    /// Holds either the loaded RaftItem2, an ErrorInfo, or null, so Exists and Item are derived by
    /// a type test rather than by separate flags.
    /// </summary>
    private readonly object itemOrError;
    /// <summary>
    /// Holds a Pipeline, an ErrorInfo, or null. A string passed to the first constructor is
    /// converted to ErrorInfo, so Valid is true only for a real Pipeline.
    /// </summary>
    private readonly object? pipelineOrError;

    /// <summary>
    /// Wraps <see cref="RaftItemLoadResults"/> giving it an implicit type of <see cref="Pipeline"/>
    /// </summary>
    public PipelineLoadResults(RaftItemLoadResults loadResults, object pipelineOrError)
    {
        // A plain error string is wrapped here with the item's name, or "<unknown>", so that Name
        // and Error can report it.
        if (pipelineOrError is string pipelineLoadError)
            pipelineOrError = new ErrorInfo(loadResults.Name ?? "<unknown>", pipelineLoadError);

        // Item can be a RaftItem2 even when pipelineOrError is an error, which gives the "found
        // but invalid" state.
        this.itemOrError = loadResults.Item;
        this.pipelineOrError = pipelineOrError;
        this.PipelineId = loadResults.RaftItemId;
    }

    /// <summary>
    /// Create a pipeline item.
    /// </summary>
    public PipelineLoadResults(RaftRepository2 raft, ApplicationId applicationId, RaftItem2 raftItem, object pipelineOrError)
    {
        ArgumentNullException.ThrowIfNull(raft);
        ArgumentNullException.ThrowIfNull(raftItem);
        ArgumentNullException.ThrowIfNull(pipelineOrError);

        // RaftId needs a name, so an unnamed raft is rejected before the id is built.
        if (string.IsNullOrEmpty(raft.RaftName))
            throw new ArgumentException(nameof(raft.RaftName) + " property is not set.");

        this.itemOrError = raftItem;
        this.pipelineOrError = pipelineOrError;
        this.PipelineId = RaftItemId.FromRaftItem(raftItem, new RaftId(raft.RaftId, raft.RaftName), applicationId);
    }

    /// <summary>
    /// Creates a load error for a pipeline.
    /// </summary>
    /// <param name="itemName">Name of item that was invalid to load.</param>
    /// <param name="loadError">Load error message.</param>
    public PipelineLoadResults(string itemName, string loadError)
    {
        ArgumentNullException.ThrowIfNull(itemName);
        ArgumentNullException.ThrowIfNull(loadError);

        // No item was found, so Exists, Valid, Item and Pipeline are all false or null, and only
        // Name and Error are available.
        this.PipelineId = null;
        this.itemOrError = new ErrorInfo(itemName, loadError);
        this.pipelineOrError = null;
    }

    public PipelineLoadResults(RaftItemId pipelineId, string loadError)
    {
        ArgumentNullException.ThrowIfNull(pipelineId);
        ArgumentNullException.ThrowIfNull(loadError);

        this.PipelineId = pipelineId;
        // The id is kept even though loading failed, so callers can still identify and address the
        // item.
        this.itemOrError = new ErrorInfo(pipelineId.ItemName, loadError);
        this.pipelineOrError = null;
    }

    public RaftItemId? PipelineId { get; }

    public Pipeline? Pipeline => this.pipelineOrError as Pipeline;
    private ErrorInfo? PipelineError => this.pipelineOrError as ErrorInfo;

    public RaftItem2? Item => this.itemOrError as RaftItem2;
    private ErrorInfo? ItemError => this.itemOrError as ErrorInfo;

    /// <summary>
    /// Names are tried from the most specific source to the least: the parsed pipeline, then the
    /// id, then either error record.
    /// </summary>
    public string? Name => this.Pipeline?.Name ?? this.PipelineId?.ItemName ?? this.PipelineError?.Name ?? this.ItemError?.Name;
    /// <summary>
    /// An item-level error takes precedence over a pipeline-parse error when both are present.
    /// </summary>
    public string? Error => this.ItemError?.Message ?? this.PipelineError?.Message;

    /// <summary>
    /// Is the item both found and valid?
    /// </summary>
    [MemberNotNullWhen(true, nameof(Pipeline), nameof(PipelineId))]
    public bool Valid => this.pipelineOrError is Pipeline;

    /// <summary>
    /// Is it found, even if invalid?
    /// </summary>
    [MemberNotNullWhen(true, nameof(Item), nameof(ModifiedByUser), nameof(Version))]
    public bool Exists => this.itemOrError is RaftItem2;



    public string? ToAppRelativeId(ApplicationId? applicationContext = null) => this.PipelineId?.ToAppRelativeId(applicationContext);


    /// <summary>
    /// Returns default(DateTimeOffset) when no item exists.
    /// </summary>
    public DateTimeOffset LastWriteTime => this.Item?.LastWriteTime ?? default;
    public string? ModifiedByUser => this.Item?.ModifiedByUser;
    public string? Version => this.Item?.ItemVersion;

    private sealed class ErrorInfo
    {
        public ErrorInfo(string itemName, string loadError)
        {
            this.Name = itemName;
            this.Message = loadError;
        }

        public string Name { get; }
        public string Message { get; }
    }
}
#endregion PipelineLoadResults
#region PipelineModels

public static class PipelineExtensions
{
    /// <summary>
    /// Names are matched case-insensitively, and the first match wins if names repeat. Returns -1
    /// when there is no match.
    /// </summary>
    public static int IndexOf(this IList<PipelineStage> stages, string name)
    {
        ArgumentNullException.ThrowIfNull(stages);

        for (int i = 0; i < stages.Count; i++)
        {
            if (string.Equals(stages[i].Name, name, StringComparison.OrdinalIgnoreCase))
                return i;
        }

        return -1;
    }
    public static PipelineStage? TryGetStage(this Pipeline pipeline, string name)
    {
        ArgumentNullException.ThrowIfNull(pipeline);

        return TryGetStage(pipeline.Stages, name);
    }
    public static PipelineStage? TryGetStage(this IList<PipelineStage> stages, string name)
    {
        ArgumentNullException.ThrowIfNull(stages);
        if (string.IsNullOrEmpty(name))
            return null;

        foreach (var s in stages)
        {
            if (string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                return s;
        }

        return null;
    }
    public static string? TryDescribeTarget(this Pipeline pipeline, string stageName, int targetIndex)
    {
        var stage = pipeline.TryGetStage(stageName);
        if (stage == null)
            return null;
        // A description only distinguishes one target from its siblings, so a stage with fewer
        // than two targets, or an index outside the list, yields null.
        if (stage.Targets.Count < 2 || targetIndex < 0 || stage.Targets.Count <= targetIndex)
            return null;

        // 1st preference, use Environment
        if (stage.Targets.Select(t => t.EnvironmentName).Distinct().ToList().Count > 1)
            return stage.Targets[targetIndex].EnvironmentName;
        // 2nd preference Script
        if (stage.Targets.Select(t => t.ScriptId).Distinct().ToList().Count > 1)
            return stage.Targets[targetIndex].ScriptId;
        // 3rd preference Servers
        if (stage.Targets.Select(t => string.Join(",", t.ServerNames)).Distinct().ToList().Count > 1)
            return string.Join(",", stage.Targets[targetIndex].ServerNames);
        // 4th preference ServerRoles
        if (stage.Targets.Select(t => string.Join(",", t.ServerRoleNames)).Distinct().ToList().Count > 1)
            return string.Join(",", stage.Targets[targetIndex].ServerRoleNames);


        return null;
    }
    public static PipelineStage? TryGetNextStage(this Pipeline pipeline, PipelineStage current)
    {
        ArgumentNullException.ThrowIfNull(pipeline);

        var currentIndex = pipeline.Stages.IndexOf(current);
        var newIndex = currentIndex + 1;

        // IndexOf returns -1 when current is absent, which makes newIndex 0. Returning null here
        // stops an unknown stage from being treated as coming before the first stage.
        if (newIndex == 0)
            return null;
        if (newIndex < pipeline.Stages.Count)
            return pipeline.Stages[newIndex];

        return null;
    }
    public static PipelineStage? TryGetPreviousStage(this Pipeline pipeline, PipelineStage current)
    {
        ArgumentNullException.ThrowIfNull(pipeline);

        var currentIndex = pipeline.Stages.IndexOf(current);
        var newIndex = currentIndex - 1;

        // This also covers an absent stage, where IndexOf gives -1 and newIndex is -2.
        if (newIndex < 0)
            return null;

        return pipeline.Stages[newIndex];
    }
    public static PipelineStage? TryGetNextStage(this Pipeline pipeline, string name)
    {
        ArgumentNullException.ThrowIfNull(pipeline);

        // The stage name is matched case-insensitively. An unknown, null or empty name falls back
        // to the first stage, or to null when the pipeline has no stages.
        var current = TryGetStage(pipeline.Stages, name);
        if (current == null)
            return pipeline.Stages.FirstOrDefault();

        return TryGetNextStage(pipeline, current);
    }
    public static void ResequenceStage(this Pipeline pipeline, PipelineStage stage, int newIndex)
    {
        ArgumentNullException.ThrowIfNull(pipeline);
        ArgumentNullException.ThrowIfNull(stage);
        // The index is checked against the count before removal. Since the stage is already in the
        // list, Count - 1 is the last valid position after the remove and insert.
        if (newIndex < 0 || newIndex >= pipeline.Stages.Count)
            throw new ArgumentOutOfRangeException(nameof(newIndex));

        var oldIndex = pipeline.Stages.IndexOf(stage);
        if (oldIndex < 0)
            throw new InvalidOperationException($"Stage {stage.Name} not found in pipeline {pipeline.Name}.");

        // The stage is removed before it is inserted, so newIndex refers to positions in the list
        // without the stage. For example, moving index 0 to 2 in [A,B,C] gives [B,C,A].
        pipeline.Stages.RemoveAt(oldIndex);
        pipeline.Stages.Insert(newIndex, stage);
    }
    public static void ResequenceTarget(this Pipeline pipeline, PipelineStage stage, PipelineStageTarget target, int newIndex)
    {
        ArgumentNullException.ThrowIfNull(pipeline);
        ArgumentNullException.ThrowIfNull(stage);
        if (newIndex < 0 || newIndex >= stage.Targets.Count)
            throw new ArgumentOutOfRangeException(nameof(newIndex));

        // Lookup uses the list's own IndexOf, which compares by equality on the target, not by any
        // name.
        var oldIndex = stage.Targets.IndexOf(target);
        if (oldIndex < 0)
            throw new InvalidOperationException($"Target not found in pipeline {pipeline.Name} stage {stage.Name}.");

        stage.Targets.RemoveAt(oldIndex);
        stage.Targets.Insert(newIndex, target);
    }
}

public sealed class PipelinePostDeploymentOptions
{
    public bool CreateRelease { get; set; }
    public bool CancelReleases { get; set; }
    /// <summary>
    /// DefaultValue and the initializer both say true. A missing JSON property keeps true, and
    /// serializers that omit default values skip writing true.
    /// </summary>
    [DefaultValue(true)]
    public bool DeployRelease { get; set; } = true;
}

public sealed class PipelinePostDeploymentStep
{
    public string? Script { get; set; }
    public bool RunOnFail { get; set; }
}

public sealed class PipelineStage
{
    private readonly List<PipelineStageTarget> targets = [];
    /// <summary>
    /// The gate is never null, because the setter replaces null with an empty gate.
    /// </summary>
    private PipelineStageGate gate = new();
    private IList<string>? predeployment;
    private IList<PipelinePostDeploymentStep>? postdeployment;
    private IList<EventListenerBase>? postDeploymentEventListeners;

    public string Name { get; set; }
    public string Description { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public TargetExecutionMode TargetExecutionMode { get; set; }

    public IList<PipelineStageTarget> Targets
    {
        get => this.targets;
        set
        {
            // The setter copies the values into the owned list instead of keeping the caller's
            // list. Assigning null leaves the list empty, and later changes to the source list are
            // not seen.
            this.targets.Clear();
            if (value != null)
                this.targets.AddRange(value);
        }
    }

    public PipelineStageGate Gate
    {
        get => this.gate;
        // Assigning null gives a fresh empty gate, so callers never need a null check.
        set => this.gate = value ?? new();
    }

    public bool AutoPromote { get; set; }

    public bool? AllowMultipleActiveBuilds { get; set; }

    [JsonConverter(typeof(PersistedObjectJsonConverter))]
    [Obsolete("Use Pipeline.Events")]
    public IList<EventListenerBase>? PostDeploymentEventListeners
    {
        get => this.postDeploymentEventListeners;
        set => this.postDeploymentEventListeners = value;
    }
    [Obsolete("Use Pipeline.Events")]
    public IList<string>? PreDeploymentSteps
    {
        get => this.predeployment;
        set => this.predeployment = value;
    }
    [Obsolete("Use Pipeline.Events")]
    public IList<PipelinePostDeploymentStep>? PostDeploymentSteps
    {
        get => this.postdeployment;
        set => this.postdeployment = value;
    }
    [Obsolete("Use Pipeline.TemplateVariables with prompt at stage")]
    public IDictionary<string, VariableValueJsonModel>? Variables { get; set; }
}

public sealed class PipelineStageGate
{
    private readonly List<UserApproval> userApprovals = [];
    private readonly List<GroupApproval> groupApprovals = [];
    private readonly List<PromotionRequirement> automaticApprovals = [];
    private readonly List<DeploymentWindow> deploymentWindows = [];
    private AutomatedChecks automatedChecks = new();

    public IList<UserApproval> UserApprovals
    {
        get => this.userApprovals;
        set
        {
            this.userApprovals.Clear();
            if (value != null)
                this.userApprovals.AddRange(value);
        }
    }

    public IList<GroupApproval> GroupApprovals
    {
        get => this.groupApprovals;
        set
        {
            this.groupApprovals.Clear();
            if (value != null)
                this.groupApprovals.AddRange(value);
        }
    }

    public IList<DeploymentWindow> DeploymentWindows
    {
        get => this.deploymentWindows;
        set
        {
            this.deploymentWindows.Clear();
            if (value != null)
                this.deploymentWindows.AddRange(value);
        }
    }

    public AutomatedChecks AutomatedChecks
    {
        // This getter and setter together keep AutomatedChecks non-null even if the field were
        // left null.
        get => this.automatedChecks ?? new();
        set => this.automatedChecks = value ?? new();
    }

    [JsonConverter(typeof(PersistedObjectJsonConverter))]
    public IList<PromotionRequirement> AutomaticApprovals
    {
        get => this.automaticApprovals;
        set
        {
            this.automaticApprovals.Clear();
            if (value != null)
                this.automaticApprovals.AddRange(value);
        }
    }

    [JsonIgnore]
    public bool HasApprovals => this.AutomatedChecks.HasAutomatedChecks || ((this.UserApprovals?.Count ?? 0) | (this.GroupApprovals?.Count ?? 0) | (this.AutomaticApprovals?.Count ?? 0)) > 0;

    [JsonIgnore]
    public bool HasManualApprovals => ((this.UserApprovals?.Count ?? 0) | (this.GroupApprovals?.Count ?? 0)) > 0;
}

public sealed class PipelineStageTarget
{
    private readonly List<string> servers = [];
    private readonly List<string> serverRoles = [];
    private DefaultTargetServerContext serverContext;

    /// <summary>
    /// Name of target to deploy to; this can be a plan name or an environment name.
    /// </summary>
    [Obsolete("Use ScriptId")]
    public string? PlanName { get; set; }

    /// <summary>
    /// Embedded or native script ID
    /// </summary>
    public string? ScriptId { get; set; }

    /// <summary>
    /// Environment to deploy to
    /// </summary>
    public string? EnvironmentName { get; set; }

    /// <summary>
    /// The build importer template of the older pipelines, on a first stage target
    /// </summary>
    public Privobex.BuildMaster.Extensibility.BuildImporters.BuildImporterTemplateBase? BuildImporterTemplate { get; set; }

    /// <summary>
    /// Explicit list of servers to deploy to
    /// </summary>
    public IList<string> ServerNames
    {
        get => this.servers;
        set
        {
            this.servers.Clear();
            if (value != null)
                this.servers.AddRange(value);
        }
    }

    /// <summary>
    /// List of server roles; if any server in server role is set, deploy to that server
    /// </summary>
    public IList<string> ServerRoleNames
    {
        get => this.serverRoles;
        set
        {
            this.serverRoles.Clear();
            if (value != null)
                this.serverRoles.AddRange(value);
        }
    }

    /// <summary>
    /// Indicates whether the default server context should be overwritten.
    /// </summary>
    public DefaultTargetServerContext DefaultServerContext
    {
        get => this.serverContext;
        set
        {
            // Explicit server names apply only in the Specific context. Switching to any other
            // context discards them, and switching back does not restore them.
            if (value != DefaultTargetServerContext.Specific)
                this.servers.Clear();
            this.serverContext = value;
        }
    }

    /// <summary>
    /// Represents a target's parallel deployment grouping. If null (the default) the deployment group is calculated automatically. If zero, the
    /// target will run in serial with any other target that is in serial mode. If greater than zero, the integer provided represents a group
    /// number, and all targets with the same group number will deploy in parallel with one another, but will wait for completion of a deployment
    /// in any group with an a lower group number.
    /// </summary>
    public int? ParallelGrouping { get; set; }

    /// <summary>
    /// Execution mode for server operations within the target. If null (the default), the target's execution mode is used.
    /// If set, takes precedence over the target-level execution mode for server operations.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public TargetExecutionMode? TargetServerExecutionMode { get; set; }
}

public sealed class PipelineValidationResult
{
    public PipelineValidationResult(IEnumerable<string> errors, IEnumerable<string> warnings)
    {
        ArgumentNullException.ThrowIfNull(errors);
        ArgumentNullException.ThrowIfNull(warnings);

        // The inputs are copied, so later changes to the source sequences do not affect the
        // result.
        this.Errors = errors.ToList().AsReadOnly();
        this.Warnings = warnings.ToList().AsReadOnly();
    }

    /// <summary>
    /// Gets a value indicating whether the object this result is for is considered valid
    /// </summary>
    public bool Valid => this.Errors.Count == 0;

    /// <summary>
    /// Gets a value indicating whether the object this result is for is considered valid and has no warnings
    /// </summary>
    public bool ValidNoWarnings => this.Valid && this.Warnings.Count == 0;

    /// <summary>
    /// Gets object seralized errors
    /// </summary>
    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// Gets object serialzied warnings
    /// </summary>
    public IReadOnlyList<string> Warnings { get; }
}

public sealed class ReleaseDatePrompt
{
    public required string Name { get; set; }
    public int? DefaultDuration { get; set; }
    public int? DefaultStartDays { get; set; }
}
public sealed class UserApproval
{
    public string? Name { get; set; }
    public string? Description { get; set; }
}
#endregion PipelineModels
