/*
 * Holds a pipeline's stages, template variables and event listeners, and reads and writes them as
 * JSON, or as XML when loading a stored item. Loading gets the item, picks XML or JSON from the
 * first character, parses it, runs the fix-up pass and updates the cache; CreateFromJson parses
 * and runs the same fix-up. The fix-up moves legacy members (page variables, stage steps,
 * post-deployment listeners and options) into template variables and event listeners. It then
 * rebuilds those legacy members from the new state, so both views agree. Validation round-trips
 * the pipeline through JSON and checks referenced names against environment, plan and server name
 * sets. HandleEventAsync dispatches pipeline events to the listeners.
 */
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Pipelines.Events;
using Privobex.BuildMaster.Pipelines.XML;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.Servers;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines;

public sealed partial class Pipeline
{
    /// <summary>
    /// Backing lists for the public list properties. The setters copy into these instances instead
    /// of replacing them, so a list reference obtained earlier stays live and the getters never
    /// return null.
    /// </summary>
    private readonly List<PipelineStage> stages = [];
    private readonly List<TemplateVariable> templateVariables = [];
    private readonly List<PipelineEventListener> eventListeners = [];
    public Pipeline()
    {
    }

    /// <summary>
    /// Paired with DefaultValueHandling.Ignore in ToJson, a true value is left out of the JSON. The
    /// property initializer then restores true when the property is absent on load.
    /// </summary>
    [DefaultValue(true)]
    public bool EnforceStageSequence { get; set; } = true;
    [DefaultValue(true)]
    public bool Active { get; set; } = true;
    public string? Name { get; set; }
    public string? Color { get; set; }
    public string? Description { get; set; }
    public int? ReleaseIterationDays { get; set; }
    public IList<PipelineStage> Stages
    {
        get => this.stages;
        set
        {
            this.stages.Clear();
            // Assigning null empties the list rather than storing null.
            if (value is not null) this.stages.AddRange(value);
        }
    }

    /// <summary>
    /// JSON that carries its own array replaces this single default prompt. A non-null array is
    /// always written by ToJson, because the default it compares against is null.
    /// </summary>
    public ReleaseDatePrompt[]? ReleaseDatePrompts { get; set; } = [new() { Name = "Target" }];

    /// <summary>
    /// These obsolete members are still serialized. The fix-up pass migrates them and then rebuilds
    /// them from TemplateVariables and EventListeners, so after loading they mirror the current
    /// state and are never null.
    /// </summary>
    [Obsolete("Use TemplateVariables")]
    public IDictionary<string, VariableValueJsonModel>? Variables { get; set; }
    [Obsolete("Use Events")]
    public PipelinePostDeploymentOptions? PostDeploymentOptions { get; set; }
    public IList<TemplateVariable> TemplateVariables
    {
        get => this.templateVariables;
        set
        {
            this.templateVariables.Clear();
            if (value is not null) this.templateVariables.AddRange(value);
        }
    }
    public IList<PipelineEventListener> EventListeners
    {
        get => this.eventListeners;
        set
        {
            this.eventListeners.Clear();
            if (value is not null) this.eventListeners.AddRange(value);
        }
    }

    public string ToJson()
    {
        // Null members are omitted, and so are members equal to their default. For example,
        // EnforceStageSequence is written only when false, and an unset ReleaseIterationDays is
        // not written.
        return JsonConvert.SerializeObject(
            this,
            Formatting.Indented,
            new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore,
            }
        );
    }

    /// <summary>
    /// Usage is a flag set, so one variable marked Release and Build appears in both this sequence
    /// and the next one.
    /// </summary>
    public IEnumerable<TemplateVariable> GetReleaseVariables() => this.TemplateVariables.Where(v => v.Usage.HasFlag(TemplateVariableUsage.Release));
    public IEnumerable<TemplateVariable> GetBuildVariables() => this.TemplateVariables.Where(v => v.Usage.HasFlag(TemplateVariableUsage.Build));
    /// <summary>
    /// A null or empty stage name returns every deploy variable. Otherwise a deploy variable is
    /// kept if it has no stage names, or if it lists the stage in any letter case. A variable
    /// scoped to ["Test"] is returned for "test" but not for "Prod".
    /// </summary>
    public IEnumerable<TemplateVariable> GetDeployVariables(string? stageName)
    {
        var variables = this.TemplateVariables.Where(v => v.Usage.HasFlag(TemplateVariableUsage.Deploy));
        if (string.IsNullOrEmpty(stageName))
            return variables;
        return variables.Where(v => v.PipelineStageNames.Count == 0 || v.PipelineStageNames.Contains(stageName, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matching listeners run one after another in list order, and each is awaited. Run-statement
    /// listeners are not invoked here; they only raise a flag that is acted on after the loop.
    /// </summary>
    public async Task HandleEventAsync(Builds_Extended build, PipelineEvent pevent, DB.Context? db = null)
    {
        db ??= DB.Context.Default;
        bool triggerExecution = false;
        foreach (var listener in this.EventListeners)
        {
            if (listener.Event == pevent)
            {
                if (listener is RunStatementEventListener)
                {
                    triggerExecution = true;
                }
                else
                {
                    await listener.EventOccurredAsync(new PipelineEventInfo(pevent, db, build)).ConfigureAwait(false);
                }
            }
        }

        // However many run-statement listeners matched, at most one execution is created. It is
        // created only for the rejection and pipeline-completion events; for any other event the
        // flag has no effect.
        if (triggerExecution)
        {
            switch (pevent)
            {
                case PipelineEvent.AfterBuildRejection:
                case PipelineEvent.AfterPipelineCompletion:
                    await db.Executions_CreateBuildCompletionExecutionAsync(build.Build_Id, DateTime.UtcNow, BuildMasterConfig.Service.HighAvailabilityMode).ConfigureAwait(false);    
                    break;
            }
        }
    }

    public static (
        HashSet<string> Environments, 
        HashSet<string> Plans, 
        HashSet<string> Servers
        ) GetExternalDataForValidation(ApplicationId scope)
    {
        // All three sets compare case-insensitively, matching how NameIsMissing looks names up.
        // Plans cover both script and operation items, named as seen from the given scope.
        return (
            Environments: DB.Environments_GetEnvironments().Select(e => e.Environment_Name).ToHashSet(StringComparer.OrdinalIgnoreCase),
            Plans: RaftItems.GetAllItemsForContext(scope, RaftItemType.Script, RaftItemType.Operation).Select(i => i.GetScopedName(scope)).ToHashSet(StringComparer.OrdinalIgnoreCase),
            Servers: DB.Servers_GetServers(true).Select(s => s.Server_Name).ToHashSet(StringComparer.OrdinalIgnoreCase)
        );
    }

    /// <summary>
    /// Callers validating many pipelines can pass externalData to avoid reloading the name sets
    /// each time. The two local iterators are deferred: their bodies run only when the result
    /// enumerates them, and they run again on each enumeration.
    /// </summary>
    public PipelineValidationResult ValidatePipeline(
        RaftItemId pipelineId,
        (HashSet<string> Environments, HashSet<string> Plans, HashSet<string> Servers)? externalData = null
    )
    {
        var (allEnvironments, allScripts, allServers) = externalData ?? GetExternalDataForValidation(pipelineId.ApplicationId);

        IEnumerable<string> ErrorMessages()
        {
            // C# does not allow yield return inside a try block that has a catch clause, so the
            // exception message is captured and yielded afterwards. The round-trip result is
            // discarded; its fix-up runs on a new instance, not on this pipeline.
            string? jsonError = null;
            try
            {
                var json = this.ToJson();
                CreateFromJson(pipelineId, json);
            }
            catch (Exception ex)
            {
                jsonError = ex.Message;
            }
            if (jsonError is not null)
                yield return jsonError;
            if (string.IsNullOrEmpty(this.Name))
                yield return "Pipeline must have a name.";
            // Only the letter case of the name may change here. An empty name produces this
            // message as well as the one above whenever the item name is not empty.
            if (!string.Equals(this.Name, pipelineId.ItemName, StringComparison.OrdinalIgnoreCase))
                yield return $"Pipeline cannot be renamed from \"{pipelineId.ItemName}\" to \"{this.Name}\" via editing; use the rename pipeline page.";
            // Only the leading '#' and a total length of 7 are checked. The six characters after
            // it are not inspected.
            if (!string.IsNullOrEmpty(this.Color) && (!this.Color.StartsWith("#") || this.Color.Length != 7))
                yield return "Pipeline color must be in the format #RRGGBB.";

            var stageNames = this.Stages.Select(s => s.Name).ToList();
            var siName = stageNames.FirstOrDefault(string.IsNullOrWhiteSpace);
            if (siName is not null)
                yield return $"A stage name is required, but stage at index {this.Stages.IndexOf(siName)} does not have a name.";
            // Null names are skipped, because the lifted comparison with a null length is false.
            var longName = stageNames.FirstOrDefault(n => n?.Length > 50);
            if (longName is not null)
                yield return $"Stage name \"{longName}\" must be 50 characters or fewer.";

            // One occurrence of each distinct name is removed, and whatever remains is a
            // duplicate. The set keeps the casing seen first, while List.Remove matches exactly.
            // For ["A","B","A"], removing "A" and "B" leaves ["A"]. For ["A","a"], the set holds
            // only "A", so "a" remains and is reported.
            foreach (var dupName in this.Stages.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase))
                stageNames.Remove(dupName);
            if (stageNames.Count > 0)
                yield return $"Stage names must be unique, but \"{stageNames.First()}\" is used more than once.";

            foreach (var stage in this.Stages)
            {
                // Start and end are parsed independently, so one window can yield two messages.
                foreach (var dw in stage.Gate.DeploymentWindows)
                {
                    if (!DateTimeOffset.TryParse(dw.StartTime, out _))
                        yield return $"Deployment window start time '{dw.StartTime}' is invalid for '{stage.Name}' stage.";
                    if (!DateTimeOffset.TryParse(dw.EndTime, out _))
                        yield return $"Deployment window end time '{dw.EndTime}' is invalid for '{stage.Name}' stage.";
                }
            }
        }

        IEnumerable<string> WarningMessages()
        {
            if (this.Stages.Count == 0)
                yield return "Pipeline has no pipeline stages.";
            // Each target is paired with its stage so messages can name the stage. The list is
            // built once and scanned by the three checks below.
            var ref_targets = this.Stages.SelectMany(s => s.Targets.Select(t => (t, s))).ToList();
            var missingEnvs = ref_targets.Where(ts => Pipeline.NameIsMissing(ts.t.EnvironmentName, allEnvironments));
            foreach (var (t, s) in missingEnvs)
                yield return $"The environment \"{t.EnvironmentName}\" used in stage \"{s.Name}\" does not exist.";
            var missingScripts = ref_targets.Where(ts => Pipeline.NameIsMissing(ts.t.ScriptId, allScripts));
            foreach (var (t, s) in missingScripts)
                yield return $"The script \"{t.ScriptId}\" used in stage \"{s.Name}\" does not exist.";
            // A target produces one message for each unknown server name it lists.
            var missingServers = ref_targets.SelectMany(ts => ts.t.ServerNames.Select(sn => (t: ts.t, s: ts.s, sn))).Where(ts => Pipeline.NameIsMissing(ts.sn, allServers));
            foreach (var (_, s, sn) in missingServers)
                yield return $"The server \"{sn}\" used in stage \"{s.Name}\" does not exist.";
        }

        return new PipelineValidationResult(ErrorMessages(), WarningMessages());
    }

    public bool IsIssueTrackerInclused()
    {
        // True when any stage's automated checks require closed issues or specific statuses, or
        // when any listener is one of the issue tracker listener types.
        var hasClosedIssue = this.Stages?.Any(s => s.Gate.AutomatedChecks.HasAutomatedChecks && s.Gate.AutomatedChecks.Issues != null && (s.Gate.AutomatedChecks.Issues.Closed || s.Gate.AutomatedChecks.Issues.Statuses.Count > 0)) == true;
        var hasIssueTrackerEventListener = this.EventListeners?.Any(el => el is IssueTrackerProjectEventListener) == true;
        var hasTransitionIssueTrackerIssueEventListener = this.EventListeners?.Any(el => el is TransitionIssuesEventListener) == true;
        var hasIsseTrackerEventListenerInStages = this.EventListeners?.Any(el => el is IssueTrackerProjectEventListener) == true;
        return hasClosedIssue || hasIssueTrackerEventListener || hasTransitionIssueTrackerIssueEventListener || hasIsseTrackerEventListenerInStages;
    }

    public static Pipeline CreateFromJson(RaftItemId pipelineId, string jsonPipeline)
    {
        // An empty string throws ArgumentNullException just as null does.
        if (string.IsNullOrEmpty(jsonPipeline))
            throw new ArgumentNullException(nameof(jsonPipeline));

        var pipeline = JsonConvert.DeserializeObject<Pipeline>(jsonPipeline);

        // The fix-up scopes migrated data to the pipeline's application, exactly as a raft load
        // does.
        pipeline.FixDataAndAdaptLegacyPipelineComponents(pipelineId.ApplicationId);

        return pipeline;
    }

    /// <summary>
    /// Loads a pipeline from items configured in the specified context.
    /// </summary>
    /// <param name="applicationId">The application context.</param>
    /// <param name="pipelineName">Name of the pipeline to load.</param>
    /// <returns>A PipelineLoadResults instance containing the loaded item.</returns>
    public static PipelineLoadResults LoadFromRaft(ApplicationId applicationId, string pipelineName)
    {
        // An empty name is reported through the result object, with "(empty)" as its name, rather
        // than thrown.
        if (string.IsNullOrEmpty(pipelineName))
            return new PipelineLoadResults("(empty)", "PipelineId is null or empty.");

        // Exceptions from parsing the id or loading the item become a failed result that carries
        // the exception message.
        try
        {
            return LoadFromRaft(RaftItemId.Parse(RaftItemType.Pipeline, applicationId, pipelineName));
        }
        catch (Exception ex)
        {
            return new PipelineLoadResults(pipelineName, ex.Message);
        }

    }

    public static PipelineLoadResults LoadFromRaft(RaftItemId pipelineId)
    {
        // Unlike the name-based overload, exceptions from the item lookup itself are not caught
        // here.
        return FromLoadResults(RaftItems.GetItem(pipelineId));
    }

    public static async Task<PipelineLoadResults> LoadFromRaftAsync(RaftItemId pipelineId)
    {
        return FromLoadResults(await RaftItems.GetItemAsync(pipelineId).ConfigureAwait(false));
    }

    /// <summary>
    /// Checks run in this order: existence, item type, parse, fix-up, cache. Only pipelines that
    /// parse successfully reach the cache.
    /// </summary>
    internal static PipelineLoadResults FromLoadResults(RaftItemLoadResults item)
    {
        if (!item.Exists)
        {
            // The wording depends on whether the id is global; IsNotGlobal is negated here.
            var message = !item.RaftItemId.ApplicationId.IsNotGlobal
                ? $"\"{item.RaftItemId.ItemName}\" was not found in Global pipelines."
                : $"\"{item.RaftItemId.ItemName}\" was not found in Application \"{item.RaftItemId.ApplicationId.Name}\"'s pipelines.";
            return new PipelineLoadResults(item.RaftItemId, message);
        }
        if (item.Item.ItemType != RaftItemType.Pipeline)
            return new PipelineLoadResults(item, $"\"{item.ItemName}\" is a {item.Item.ItemType} and not a pipeline.");

        using var reader = item.Item.OpenTextReader();
        // Peek reads the first character without consuming it, so the chosen parser still sees the
        // whole text.
        bool isXml = reader.Peek() == '<';
        Pipeline pipeline;
        try {
            pipeline = isXml
                ? XmlPipeline.Load(reader).ToPipeline()
                : JsonSerializer.CreateDefault().Deserialize<Pipeline>(new JsonTextReader(reader) { CloseInput = false });
        } catch (Exception ex) {
            return new PipelineLoadResults(item, ex.Message);
        }
        // When the item has no id, a default-constructed ApplicationId scopes the fix-up.
        pipeline.FixDataAndAdaptLegacyPipelineComponents(item.RaftItemId?.ApplicationId ?? new());
        var results = new PipelineLoadResults(item, pipeline);
        // The cache receives the pipeline after the fix-up, so cached copies are already in
        // migrated form.
        PipelineCache.UpdateCache(results);
        return results;
    }
    /// <summary>
    /// Empty names and names beginning with "$" are never reported. For example, "$Env" passes even
    /// when absent from the set, while an absent "Prod" is reported.
    /// </summary>
    internal static bool NameIsMissing(string name, HashSet<string> vals) => (!string.IsNullOrEmpty(name)) && !name.StartsWith("$") && !vals.Contains(name);

    /// <summary>
    /// Fixes various issues found in pipelines (mostly legacy garbage).
    /// </summary>
    private void FixDataAndAdaptLegacyPipelineComponents(ApplicationId applicationId)
    {
        // Legacy variables are moved before any stage is renamed, so variables copied from stages
        // use the stage names as they were saved.
        // The older pages read and edit the pipeline's and each stage's variables: where given, they stand for its constant deploy variables read before.
        static bool IsPageVariable(TemplateVariable v) => v.Usage == TemplateVariableUsage.Deploy && v.Type == VariableTemplateType.Constant && v.Name != null;
        // Groups matching page variables by name, ignoring case, and keeps the last one of each
        // group. Two variables named "Url", with "a" and then "b", yield Url=b.
        Dictionary<string, VariableValueJsonModel> PageVariables(Func<TemplateVariable, bool> scope) => this.templateVariables.Where(v => IsPageVariable(v) && scope(v))
            .GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => new VariableValueJsonModel(g.Last().InitialValue, g.Last().Sensitive), StringComparer.OrdinalIgnoreCase);
        // A present Variables dictionary is authoritative for pipeline-wide page variables. Even
        // an empty one deletes the existing ones before migration re-adds its entries, while null
        // leaves them untouched.
        if (this.Variables != null)
            this.templateVariables.RemoveAll(v => IsPageVariable(v) && v.PipelineStageNames.Count == 0);
        if (this.Variables?.Count > 0)
        {
            this.MigrateLegacyVariables(this.Variables);
        }

        // Remove renamed stage names for any stage that doesn't have the first name (in prior implementations, only the first name was saved)
        foreach (var stageWithRenamedName in this.Stages.GroupBy(s => s.Name).SelectMany(g => g.Where((s, i) => i > 0)))
        {
            // Grouping is case-sensitive. For stages A, A, B, the second A loses its name here and
            // is then named "(stage-1)" by the loop below.
            stageWithRenamedName.Name = null;
        }

        foreach (var stage in this.Stages)
        {
            // The pattern is not anchored, so any name containing "(stage-N)" is replaced entirely
            // by its current index. Placeholder names are therefore renumbered after stages are
            // reordered.
            if (string.IsNullOrWhiteSpace(stage.Name) || Regex.IsMatch(stage.Name, @"\(stage-[0-9]+\)"))
                stage.Name = $"(stage-{this.stages.IndexOf(stage)})";

            foreach (var target in stage.Targets)
            {
                // An empty name becomes null, which ToJson then omits.
                if (string.IsNullOrEmpty(target.EnvironmentName))
                    target.EnvironmentName = null;
                // PlanName moves to ScriptId only when ScriptId is empty. When both are set, both
                // are kept.
                if (string.IsNullOrEmpty(target.ScriptId) && !string.IsNullOrEmpty(target.PlanName))
                {
                    target.ScriptId = target.PlanName;
                    target.PlanName = null;
                }
            }

            // look for issue tracker gates
            var gates = stage.Gate.AutomaticApprovals.OfType<IssuesClosedPromotionRequirement>().ToList();
            if (gates.Any())
            {
                stage.Gate.AutomatedChecks.Issues.Closed = true;
            }

            var issueTrackerGates = stage.Gate.AutomaticApprovals.OfType<IssueTrackerPromotionRequirement>().ToList();
            if (issueTrackerGates.Any())
            {
                // Statuses from every issue tracker gate in the stage are combined, and the result
                // replaces any existing list.
                stage.Gate.AutomatedChecks.Issues.Statuses = issueTrackerGates.SelectMany(i => i.RequiredStatuses).ToList();
            }

            // look for variable gates
            var variableGates = stage.Gate.AutomaticApprovals.OfType<VariablePromotionRequirement>().ToList();
            if (variableGates.Any())
            {
                // Produces one "name=value" line per variable gate.
                stage.Gate.AutomatedChecks.Variables = string.Join(Environment.NewLine, variableGates.Select(v => v.GetProcessedVariableName() + "=" + v.VariableValue));
            }

            // look for unit test gates
            var unitTestGates = stage.Gate.AutomaticApprovals.OfType<UnitTestsPromotionRequirement>().ToList();
            if (unitTestGates.Any())
            {
                if (unitTestGates.All(u => string.IsNullOrEmpty(u.TestGroupName)))
                {
                    // If any gate treats inconclusive results as failure, the stricter requirement
                    // is chosen.
                    stage.Gate.AutomatedChecks.Tests = unitTestGates.Any(u => u.InconclusiveIsFailure) ? UnitTestRequirements.AllPassing : UnitTestRequirements.AllPassingOrInclusive; // this version's names of the strict and inconclusive-allowing requirements
                }
                else
                {
                    // This clears only the local list. Unit test gates that name a test group are
                    // therefore left out of the removal below and stay in AutomaticApprovals
                    // unchanged.
                    unitTestGates.Clear();
                }
            }

            // look for time based gates
            var timeGates = stage.Gate.AutomaticApprovals.OfType<TimeBasedPromotionRequirement>().ToList();
            foreach (var timeGate in timeGates)
            {
                // Each time gate is appended as a deployment window; windows already on the stage
                // are kept.
                stage.Gate.DeploymentWindows.Add(timeGate.ToDeploymentWindow());
            }

            // remove all known converted gates above
            foreach (var approval in Enumerable.Empty<PromotionRequirement>().Concat(gates).Concat(issueTrackerGates).Concat(variableGates).Concat(unitTestGates).Concat(timeGates))
                stage.Gate.AutomaticApprovals.Remove(approval);

            // Captures the current loop stage and matches its name in any letter case.
            bool InStage(TemplateVariable v) => v.PipelineStageNames.Contains(stage.Name, StringComparer.OrdinalIgnoreCase);
            if (stage.Variables != null)
            {
                // Page variables lose this stage's name, and only those left with no stages are
                // dropped. A variable scoped to [A, B], when stage A supplies Variables, keeps [B]
                // and survives.
                var read = this.templateVariables.Where(v => IsPageVariable(v) && InStage(v)).ToList();
                read.ForEach(v => v.PipelineStageNames.RemoveAll(n => string.Equals(n, stage.Name, StringComparison.OrdinalIgnoreCase)));
                this.templateVariables.RemoveAll(v => read.Contains(v) && v.PipelineStageNames.Count == 0);
            }
            if (stage.Variables?.Count > 0)
            {
                this.MigrateLegacyVariables(stage.Variables, stage);
            }
            // Rebuilt from the template variables, so the stage's legacy view always reflects
            // them.
            stage.Variables = PageVariables(InStage);

            // The older pages read and edit the stage's steps: where given, they stand for the stage's step listeners read before.
            bool IsStep(PipelineEventListener l, bool pre) => l.PipelineStageNames.Count == 1 && string.Equals(l.PipelineStageNames[0], stage.Name, StringComparison.OrdinalIgnoreCase)
                && (pre ? l.Event == PipelineEvent.BeforeExecution : l.Event is PipelineEvent.AfterSuccessfulExecution or PipelineEvent.AfterFailedExecution) && RunStatementEventListener.ToOtterScript(l) != null;
            // Given steps replace this stage's pre-step listeners. When the steps are null, the
            // listeners are left as they are, and the steps are then read back from them.
            if (stage.PreDeploymentSteps != null)
            {
                this.eventListeners.RemoveAll(l => IsStep(l, true));
                foreach (var step in stage.PreDeploymentSteps)
                {
                    var script = RunStatementEventListener.FromOtterScript(step);
                    script.PipelineStageNames.Add(stage.Name);
                    script.Event = PipelineEvent.BeforeExecution;
                    this.EventListeners.Add(script);
                }
            }
            stage.PreDeploymentSteps = this.eventListeners.Where(l => IsStep(l, true)).Select(RunStatementEventListener.ToOtterScript).ToList();

            if (stage.PostDeploymentSteps != null)
            {
                this.eventListeners.RemoveAll(l => IsStep(l, false));
                foreach (var step in stage.PostDeploymentSteps)
                {
                    var script = RunStatementEventListener.FromOtterScript(step.Script);
                    script.PipelineStageNames.Add(stage.Name);
                    script.Event = step.RunOnFail ? PipelineEvent.AfterFailedExecution : PipelineEvent.AfterSuccessfulExecution;
                    this.EventListeners.Add(script);
                }
            }
            stage.PostDeploymentSteps = this.eventListeners.Where(l => IsStep(l, false)).Select(l => new PipelinePostDeploymentStep { Script = RunStatementEventListener.ToOtterScript(l), RunOnFail = l.Event == PipelineEvent.AfterFailedExecution }).ToList();

            if (stage.PostDeploymentEventListeners != null)
            {
                foreach (var el in stage.PostDeploymentEventListeners)
                {
                    // The type is matched by name and the property is read through reflection, so
                    // no compile-time reference to that type is needed.
                    var elType = el.GetType();

                    // Any listener that is not an ExecutionCompletedEventListener gets a success
                    // copy. An ExecutionCompletedEventListener gets one only when its
                    // NotifyOnSuccess property reads true. Every listener always gets the failure
                    // copy below, so one legacy listener can become two.
                    if (elType.Name != "ExecutionCompletedEventListener" || (elType.GetProperty("NotifyOnSuccess")?.GetValue(el) as bool?) == true)
                    {
                        var successListener = new RunLegacyEventListener();
                        successListener.PipelineStageNames.Add(stage.Name);
                        successListener.Event = PipelineEvent.AfterSuccessfulExecution;
                        // Each copy stores its own serialized XML of the legacy listener.
                        successListener.PersistedConfigurationXml = Persistence.SerializeToPersistedObjectXml(el);
                        this.EventListeners.Add(successListener);
                    }

                    var failureListener = new RunLegacyEventListener();
                    failureListener.PipelineStageNames.Add(stage.Name);
                    failureListener.Event = PipelineEvent.AfterFailedExecution;
                    failureListener.PersistedConfigurationXml = Persistence.SerializeToPersistedObjectXml(el);
                    this.EventListeners.Add(failureListener);
                }
            }
            // Emptied after conversion so that running the fix-up again on the same pipeline adds
            // no further copies.
            stage.PostDeploymentEventListeners = [];
        }

        // For each option, true adds a listener, false removes every listener of that type, and
        // null changes nothing. Extra copies added here are trimmed below.
        if (this.PostDeploymentOptions?.DeployRelease == true)
        {
            this.eventListeners.Add(
                new DeployReleaseEventListener
                {
                    Event = PipelineEvent.AfterPipelineCompletion,
                }
            );
        }
        if (this.PostDeploymentOptions?.CancelReleases == true)
        {
            this.eventListeners.Add(
                new CancelReleasesEventListener
                {
                    Event = PipelineEvent.AfterPipelineCompletion,
                }
            );
        }
        if (this.PostDeploymentOptions?.CreateRelease == true)
        {
            this.eventListeners.Add(
                new CreateReleaseEventListener
                {
                    Event = PipelineEvent.AfterPipelineCompletion,
                }
            );
        }
        if (this.PostDeploymentOptions?.DeployRelease == false)
            this.eventListeners.RemoveAll(l => l is DeployReleaseEventListener);
        if (this.PostDeploymentOptions?.CancelReleases == false)
            this.eventListeners.RemoveAll(l => l is CancelReleasesEventListener);
        if (this.PostDeploymentOptions?.CreateRelease == false)
            this.eventListeners.RemoveAll(l => l is CreateReleaseEventListener);


        // Keeps the first listener of each run-once type and removes the rest. The candidates are
        // materialized with ToList before the list is changed.
        foreach (var emptyRunOnce in Enumerable.Empty<PipelineEventListener>().Concat(this.eventListeners.OfType<CancelReleasesEventListener>().Skip(1)).Concat(this.eventListeners.OfType<CreateReleaseEventListener>().Skip(1)).Concat(this.eventListeners.OfType<DeployReleaseEventListener>().Skip(1)).ToList())
        {
            this.eventListeners.Remove(emptyRunOnce);
        }
        // The older pages read and edit the legacy members: the options mirror the listeners, the variables the pipeline-wide ones.
        this.Variables = PageVariables(v => v.PipelineStageNames.Count == 0);
        // Rebuilt from the listeners that remain, so each option is true exactly when a matching
        // listener exists.
        this.PostDeploymentOptions = new() { DeployRelease = this.eventListeners.OfType<DeployReleaseEventListener>().Any(), CancelReleases = this.eventListeners.OfType<CancelReleasesEventListener>().Any(), CreateRelease = this.eventListeners.OfType<CreateReleaseEventListener>().Any() };
    }

    /// <summary>
    /// Each legacy entry either reuses a template variable with the same name and initial value, or
    /// adds a new constant deploy variable. When a stage is given, the variable is scoped to that
    /// stage.
    /// </summary>
    private void MigrateLegacyVariables(IDictionary<string, VariableValueJsonModel> variables, PipelineStage? stage = null)
    {
        foreach (var variable in variables)
        {
            // Names compare case-sensitively here, unlike the grouping in PageVariables.
            // {"Url":"a"} beside an existing Url="b" creates a second Url variable, and
            // PageVariables then takes the one added last.
            var templatedVariable = this.templateVariables.FirstOrDefault(v => v.Name?.Equals(variable.Key) == true && v.InitialValue == variable.Value.Value);
            if (templatedVariable != null)
            {
                if (!string.IsNullOrWhiteSpace(stage?.Name)) // still be populating stage name even if the variable is already named
                {
                    // This replaces all usage flags with Deploy alone, so a reused variable that
                    // was also marked Build or Release loses those marks.
                    templatedVariable.Usage = TemplateVariableUsage.Deploy;
                    templatedVariable.PipelineStageNames.Add(stage.Name);
                }
            }

            if (templatedVariable == null) // either not there at all, or has the same name but different initial value - need to create new one
            {
                templatedVariable = new TemplateVariable
                {
                    Name = variable.Key,
                    InitialValue = variable.Value.Value,
                    Type = VariableTemplateType.Constant,
                    ListRestrict = false,
                    Sensitive = variable.Value.Sensitive,
                    Usage = TemplateVariableUsage.Deploy
                };
                if (!string.IsNullOrWhiteSpace(stage?.Name))
                {
                    templatedVariable.PipelineStageNames.Add(stage.Name);
                }

                this.templateVariables.Add(templatedVariable);
            }
        }
    }
}
