/*
 * Makes sure that a release with a given number exists in a named application, and creates it
 * through the release API if it does not. If the release exists but its pipeline or name differs
 * from the arguments, the release is updated instead. Any supplied variables are then written onto
 * the release. The application and pipeline are looked up in caches first, and if either is
 * missing the operation logs an error and stops without touching any release. Variables are
 * written last: the release is re-read using the number that the lookup or create step produced.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Pipelines;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

[ScriptAlias("Ensure-Release")]
[DisplayName("Ensure Release")]
[Description("Ensures a release exists in another application.")]
[Example(@"Ensure-Release
(
    Application: Jalvoria.Packager,
    ReleaseNumber: $ReleaseNumber,
    Pipeline: AutoCreate,
    Variables: %(TargetServer: Tst001, ReleaseType: $ReleaseType)
);")]
[Tag("buildmaster")]
[Tag("releases")]
public sealed class EnsureReleaseOperation : ExecuteOperation
{
    [DefaultValue("$ApplicationName")]
    [ScriptAlias("Application")]
    [DisplayName("In application")]
    [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
    public string? ApplicationName { get; set; }

    [DefaultValue("$ReleaseNumber")]
    [DisplayName("Release number")]
    [ScriptAlias("ReleaseNumber")]
    public string? ReleaseNumber { get; set; }

    [DefaultValue("$PipelineName")]
    [ScriptAlias("Pipeline")]
    [DisplayName("Pipeline name")]
    [SuggestableValue(typeof(PipelineNameSuggestionProvider))]
    public string? PipelineName { get; set; }

    /// <summary>
    /// There is no default here. On creation an empty value is passed as null, but on update it is
    /// compared and passed exactly as given.
    /// </summary>
    [ScriptAlias("ReleaseName")]
    [DisplayName("Release name")]
    public string? ReleaseName { get; set; }

    [ScriptAlias("Variables")]
    [DisplayName("Variables")]
    [FieldEditMode(FieldEditMode.Persistent)]
    [PlaceholderText("%(var1: 1000, var2: $HdarFsServer, ...)")]
    public IDictionary<string, RuntimeValue>? Variables { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        using var db = new Data.DB.Context();
        var application = ApplicationCache.GetApplication(this.ApplicationName);
        // This stays -1 until both the application and the pipeline have been found, and it is
        // only read after that point.
        var applicationId = -1;

        if (application == null)
        {
            this.LogError($"Application \"{this.ApplicationName}\" was not found; cannot create release.");
            return;
        }

        // A null result means the application has no release with this number. The lookup runs
        // before the pipeline check.
        var release = await db.Releases_GetReleaseSlimAsync(application.Application_Id, this.ReleaseNumber);

        var pipeline = PipelineCache.GetPipeline(application.Application_Id, this.PipelineName);
        // The pipeline cache returns an object with an Exists flag rather than null, so that flag
        // decides this branch.
        if (!pipeline.Exists)
        {
            this.LogError($"Pipeline \"{this.PipelineName}\" not found in application {this.ApplicationName} or as a global pipeline.");
            return;
        }

        applicationId = application.Application_Id;

        string releaseNumber;
        if (release != null)
        {
            // The stored number is kept so that the variable lookup below finds this same record.
            releaseNumber = release.Release_Number;
            this.LogInformation($"Release {releaseNumber} already exists in application {this.ApplicationName}.");

            using var db2 = new Data.DB.Context();
            // The update runs only when a value differs. For example, a stored null name and an
            // empty ReleaseName count as different, so the update runs and passes the empty
            // string.
            if ((release.Pipeline_Name != this.PipelineName) || (release.Release_Name != this.ReleaseName))
            {
                this.LogInformation("Updating release...");
                await db2.Releases_CreateOrUpdateReleaseAsync(release.Application_Id, release.Release_Number, this.PipelineName, this.ReleaseName);
            }
        }
        else
        {
            // The number this call returns, not ReleaseNumber, is used for the log and for the
            // variable lookup.
            releaseNumber = API.Releases.CreateRelease(
                applicationId,
                this.PipelineName,
                this.ReleaseNumber,
                AH.NullIf(this.ReleaseName, string.Empty)
            );

            this.LogInformation($"Release {releaseNumber} created in application {this.ApplicationName}.");
        }

        if (this.Variables != null)
        {
            this.LogDebug("Setting release variables...");
            using (var db2 = new Data.DB.Context())
            {
                // The release is fetched again so that a release created above has a Release_Id to
                // attach variables to.
                var therelease = await db2.Releases_GetReleaseSlimAsync(applicationId, releaseNumber);

                foreach (var k in this.Variables)
                {
                    this.LogDebug($"Setting {k.Key}={k.Value}...");
                    // Each entry creates or overwrites one release variable. A value whose string
                    // form is null is stored as empty bytes.
                    await db2.Variables_CreateOrUpdateReleaseVariableAsync(therelease.Release_Id, k.Key, "S", PrivobexLib.UTF8Encoding.GetBytes(k.Value.AsString() ?? string.Empty), false, false);
                }
            }
        }
    }

    /// <summary>
    /// The release number comes from the raw configuration text, while the application and pipeline
    /// come from the property values.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        => new(
            new RichDescription(
                "Ensure Release ",
                new Hilite(config["ReleaseNumber"])
            ),
            new RichDescription(
                "of ",
                new Hilite(this.ApplicationName),
                " using the ",
                new Hilite(this.PipelineName),
                " pipeline"
            )
        );
}
