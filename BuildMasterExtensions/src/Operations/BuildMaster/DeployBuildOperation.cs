/*
 * Promotes and deploys the active builds of an application's releases, producing one execution per
 * build that passes every filter. For each release number it receives, CreateExecutionsAsync loads
 * the active builds and optionally narrows them to one build number. Each build is then checked
 * against the From stage, its pipeline is loaded, and a target stage is chosen: either the stage
 * after the furthest one reached, or the named To stage. Builds already promoted to that stage, or
 * that cannot be promoted without Force, are skipped. Each remaining build is promoted and then
 * deployed with the converted variables, and the execution ids are collected. GetDescription
 * builds its text only from raw configuration strings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Operations.BuildMaster;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.ExecutionEngine;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

/// <summary>
/// Deploys a new build.
/// </summary>
[ScriptAlias("Deploy-Build")]
[ScriptAlias("Deploy-Package", Obsolete = true)]
[DisplayName("Deploy Build")]
[Description("Deploys a build in BuildMaster of an application, and optionally waits for it to complete.")]
[Note("When all releases is specified, then a build in *each* release will be created.")]
[Note("When \"from\" or \"to\" pipeline stages are specified, only packages that come from or are going to those stages in their pipeline will be deployed.")]
[Tag("buildmaster")]
[Tag("releases")]
public sealed class DeployBuildOperation : CreateOrDeployBuildOperationBase
{
    /// <summary>
    /// Gets or sets the name of the application.
    /// </summary>
    [Required]
    [ScriptAlias("Application")]
    [DisplayName("In application")]
    [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
    public override string? TargetApplicationName { get; set; }

    /// <summary>
    /// Gets or sets the release number to deploy. This may also be "all" or "latest".
    /// </summary>
    [ScriptAlias("ReleaseNumber")]
    [DefaultValue("latest")]
    [DisplayName("For release number")]
    [Description("This may be a specific release number, \"latest\" or \"all\".")]
    public override string? ReleaseNumber { get; set; }

    /// <summary>
    /// Gets or sets the particular build number to deploy. If left blank, and force is false, all active builds will be deployed.
    /// </summary>
    [ScriptAlias("BuildNumber")]
    [PlaceholderText("(all active builds)")]
    [DisplayName("Build number")]
    [Description("Select a specific build number. This may also be left blank to select all active builds.")]
    public string? BuildNumber { get; set; }

    /// <summary>
    /// Gets or sets the execution variables.
    /// </summary>
    [ScriptAlias("Variables")]
    [DisplayName("Deployment variables")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [PlaceholderText("%(var1: 1000, var2: $GarvoliaFsServer, ...)")]
    public IDictionary<string, RuntimeValue>? DeploymentVariables { get; set; }

    /// <summary>
    /// Gets or sets whether to fast forward a build to a pipeline stage.
    /// </summary>
    [ScriptAlias("Force")]
    [Category("Execution")]
    [DisplayName("Force past gate")]
    public override bool Force { get; set; }


    /// <summary>
    /// True is set both by the initializer and by DefaultValue, so an instance built in code and
    /// one read from script start out the same.
    /// </summary>
    [Category("Execution")]
    [ScriptAlias("Wait")]
    [DefaultValue(true)]
    [DisplayName("Wait for deployments")]
    public override bool WaitUntilExecutionCompletes { get; set; } = true;

    /// <summary>
    /// Gets or sets the name of the package's furthest-along pipeline stage to filter on.
    /// </summary>
    [Category("Pipeline Filter")]
    [ScriptAlias("From")]
    [DisplayName("From stage")]
    [SuggestableValue(typeof(PipelineStageSuggestionProvider))]
    public string? FromPipelineStage { get; set; }
    /// <summary>
    /// Gets or sets the name of the pipeline stage to deploy to.
    /// </summary>
    [Category("Pipeline Filter")]
    [ScriptAlias("To")]
    [DisplayName("To stage")]
    [SuggestableValue(typeof(PipelineStageSuggestionProvider))]
    public string? ToPipelineStage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to fail if nothing is deployed (no matching builds).
    /// </summary>
    [Category("Execution")]
    [ScriptAlias("FailIfCannotDeploy")]
    [DisplayName("Fail if nothing is deployed")]
    public bool FailIfCannotPromote
    {
        // This property holds no state of its own. It reads and writes the base
        // FailIfCannotCreate, so both names share one value, and below it also decides whether a
        // missing environment is logged as an error or a warning.
        get => this.FailIfCannotCreate;
        set => this.FailIfCannotCreate = value;
    }

    /// <summary>
    /// Creates, promotes, or deploys a build.
    /// </summary>
    /// <param name="application">The application to create a build in.</param>
    /// <param name="releaseNumbers">The release numbers to create a build in.</param>
    protected override async Task<int[]> CreateExecutionsAsync(Data.Tables.Applications_Extended application, string[] releaseNumbers)
    {
        // Collects one id per deployed build across all releases. The array returned is empty when
        // every build is skipped.
        var executionIds = new List<int>();

        foreach (var releaseNumber in releaseNumbers)
        {
            var builds = DB.Builds_GetBuilds(application.Application_Id, releaseNumber, "Active");
            // Matching ignores case, so a BuildNumber of "b5" selects an active build numbered
            // "B5".
            if (!string.IsNullOrEmpty(this.BuildNumber))
            {
                // search for the specific active build in the release
                builds = [.. builds.Where(b => string.Equals(b.Build_Number, this.BuildNumber, StringComparison.OrdinalIgnoreCase))];
                // A requested build that is missing gets a warning and the release is skipped. A
                // release with no active builds at all only reaches the debug message below.
                if (builds.Count == 0)
                {
                    this.LogWarning($"{application.Application_Name} {releaseNumber} has no active build {this.BuildNumber}");
                    continue;
                }
            }

            if (builds.Count == 0)
            {
                this.LogDebug(application.Application_Name + " " + releaseNumber + " has no active builds; nothing to do for this release.");
                continue;
            }

            foreach (var build in builds)
            {
                // A blank From stage lets every build through. Otherwise only builds whose
                // furthest stage equals it, ignoring case, go on.
                if (!string.IsNullOrWhiteSpace(this.FromPipelineStage) && !string.Equals(this.FromPipelineStage, build.Furthest_PipelineStage_Name, StringComparison.OrdinalIgnoreCase))
                {
                    this.LogDebug($"{application.Application_Name} {releaseNumber} build {build.Build_Number}'s furthest stage is not \"{this.FromPipelineStage}\"; skipping this build...");
                    continue;
                }

                // A null id means the build's pipeline name could not be turned into a pipeline
                // item, so there is nothing to promote along.
                var raftId = RaftItemId.TryParse(RaftItemType.Pipeline, (ApplicationId)build.Application_Id, build.Pipeline_Name);
                if (raftId == null)
                {
                    this.LogWarning($"{application.Application_Name} {releaseNumber} build {build.Build_Number} does not have a pipeline.");
                    continue;
                }

                var pipeline = (await Pipeline.LoadFromRaftAsync(raftId).ConfigureAwait(false)).Pipeline;

                PipelineStage targetStage;
                if (string.IsNullOrWhiteSpace(this.ToPipelineStage))
                {
                    // With stages [Build, Test, Prod], a furthest stage of Test gives index 1 and
                    // a target of Prod. A furthest stage of Prod gives 2 + 1 >= 3, so the build is
                    // skipped.
                    var index = pipeline.Stages.IndexOf(build.Furthest_PipelineStage_Name);
                    if (index + 1 >= pipeline.Stages.Count)
                    {
                        this.LogDebug($"{application.Application_Name} {releaseNumber} build {build.Build_Number} has already been promoted to the furthest pipeline stage; skipping this build...");
                        continue;
                    }

                    targetStage = pipeline.Stages[index + 1];
                }
                else
                {
                    // A named To stage that the build's pipeline lacks comes back as null and only
                    // skips this build.
                    targetStage = pipeline.Stages.TryGetStage(this.ToPipelineStage);
                    if (targetStage == null)
                    {
                        this.LogDebug($"Pipeline for {application.Application_Name} {releaseNumber} build {build.Build_Number} does not have a \"{this.ToPipelineStage}\" stage; skipping build...");
                        continue;
                    }
                }

                // Skips a build that already has a promotion to the target stage, ignoring case,
                // so it is never promoted twice to the same stage.
                if ((await DB.Builds_GetPromotionsAsync(build.Build_Id)).Any(p => string.Equals(p.PipelineStage_Name, targetStage.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    this.LogDebug($"{application.Application_Name} {releaseNumber} build {build.Build_Number} has already been promoted to \"{targetStage.Name}\" stage; skipping build...");
                    continue;
                }

                var buildModel = new DataModels.BuildModel(build);
                // Without Force, CanPromoteAsync has to succeed and its FailureReason is logged
                // when it does not. With Force, this check is skipped and Force is also passed to
                // PromoteBuildAsync.
                if (!this.Force)
                {
                    var canBePromoted = await buildModel.CanPromoteAsync(targetStage.Name);
                    if (!canBePromoted)
                    {
                        this.LogInformation($"Cannot promote {application.Application_Name} {releaseNumber} build {build.Build_Number} to {targetStage.Name}: {canBePromoted.FailureReason}");
                        continue;
                    }
                }

                this.LogInformation($"Promoting {application.Application_Name} {releaseNumber} build {build.Build_Number} to {targetStage.Name}...");

                // Environment names are re-read for each build and compared without regard to
                // case.
                var envNames = (await DB.Environments_GetEnvironmentsAsync())
                    .Select(e => e.Environment_Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Only targets that name an environment are checked. After logging a missing one,
                // the code still goes on to promote and deploy.
                foreach (var target in targetStage.Targets.Where(t => !string.IsNullOrEmpty(t.EnvironmentName)))
                {
                    if (!envNames.Contains(target.EnvironmentName))
                    {
                        // this must be a warning because the environment could be passed in as a runtime variable
                        this.Log(
                            this.FailIfCannotPromote ? MessageLevel.Error : MessageLevel.Warning, 
                            $"Cannot promote {build.Application_Name} {build.Release_Number} build {build.Build_Number} because the environment \"{target.EnvironmentName}\" targeted does not exist."
                        );
                    }
                }

                // The promotion has to be made first, because its id is what DeployBuildAsync
                // deploys.
                var promotionId = await buildModel.PromoteBuildAsync(targetStage.Name, null, this.Force);
                this.LogDebug($"{application.Application_Name} {releaseNumber} build {build.Build_Number} promoted (promotion ID={promotionId}).");

                IDictionary<string, string>? vars = null;
                if (this.DeploymentVariables != null)
                {
                    // Each runtime value is turned into its processed string form, with keys
                    // compared without regard to case. When no variables are set, null is passed
                    // instead.
                    vars = this.DeploymentVariables.ToDictionary(v => v.Key, v => Privobex.ExecutionEngine.Variables.ProcessedString.FromRuntimeValue(v.Value).ToString(), StringComparer.OrdinalIgnoreCase);
                }

                int executionId = await buildModel.DeployBuildAsync(promotionId, vars);
                this.LogDebug($"Created execution #{executionId}.");

                executionIds.Add(executionId);
            }
        }

        return executionIds.ToArray();
    }

    /// <summary>
    /// Gets the configuration description.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // Force reads as on when its configuration string equals "True", ignoring case. Any other
        // value, or none, gives the plain "Deploy build" wording.
        var shortDesc = new RichDescription();
        if (bool.TrueString.Equals(config[nameof(this.Force)], StringComparison.OrdinalIgnoreCase))
        {
            shortDesc.AppendContent(new Hilite("Force"), " build ");
        }
        else
        {
            shortDesc.AppendContent("Deploy build ");
        }

        // The literal "BuildNumber" is the same key as nameof(this.BuildNumber) used on the next
        // line.
        if (!string.IsNullOrEmpty(config["BuildNumber"]))
        {
            shortDesc.AppendContent("number ", new Hilite(config[$"{nameof(this.BuildNumber)}"]), " ");
        }

        shortDesc.AppendContent(
            "in ",
            new ApplicationHilite(config[$"{nameof(this.TargetApplicationName)}"]),
            " ",
            new Hilite(config[$"{nameof(this.ReleaseNumber)}"])
        );

        var longDesc = new RichDescription();
        // The From and To parts are each added only when their configuration value is non-empty.
        if (!string.IsNullOrEmpty(config[nameof(this.FromPipelineStage)]))
        {
            longDesc.AppendContent("from ", new Hilite(config[nameof(this.FromPipelineStage)]));
        }

        if (!string.IsNullOrEmpty(config[nameof(this.ToPipelineStage)]))
        {
            longDesc.AppendContent("to ", new Hilite(config[nameof(this.ToPipelineStage)]));
        }

        // The wait phrase is added only when the Wait setting is the string "True", ignoring case.
        if (bool.TrueString.Equals(config[nameof(this.WaitUntilExecutionCompletes)], StringComparison.OrdinalIgnoreCase))
        {
            longDesc.AppendContent(" and wait until complete");
        }

        return new ExtendedRichDescription(shortDesc, longDesc);
    }
}
