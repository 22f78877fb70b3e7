/*
 * Creates a release in a named application through a script operation, optionally followed by
 * release variables. It looks up the application, stops if the release already exists, and checks
 * the pipeline, all inside one database context that is disposed before the release is created.
 * Creation itself goes through the release API. Variables are then written in a second context,
 * after the new release is re-read to get its id. ExecuteAsync does all of this synchronously and
 * hands back an already-completed task.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Operations.BuildMaster;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.ExecutionEngine;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

/// <summary>
/// Creates a release.
/// </summary>
[ScriptAlias("Create-Release")]
[DisplayName("Create Release")]
[Description("Creates a release in another application.")]
[Example(@"Create-Release
(
    Application: Jalvoria.Packager,
    ReleaseNumber: $ReleaseNumber,
    Pipeline: AutoCreate,
    Variables: %(TargetServer: Tst001, ReleaseType: $ReleaseType)
);")]
[Tag("buildmaster")]
[Tag("releases")]
public sealed class CreateReleaseOperation : ExecuteOperation
{
    /// <summary>
    /// Gets or sets the name of the application.
    /// </summary>
    [Required]
    [ScriptAlias("Application")]
    [DisplayName("In application")]
    [SuggestableValue(typeof(ApplicationNameSuggestionProvider))]
    public string? ApplicationName { get; set; }

    /// <summary>
    /// Gets or sets the release number.
    /// </summary>
    [DisplayName("Release number")]
    [ScriptAlias("ReleaseNumber")]
    [PlaceholderText("Auto-increment")]
    public string? ReleaseNumber { get; set; }

    /// <summary>
    /// Gets or sets the name of the pipeline.
    /// </summary>
    [Required]
    [ScriptAlias("Pipeline")]
    [DisplayName("Pipeline name")]
    [SuggestableValue(typeof(PipelineNameSuggestionProvider))]
    public string? PipelineName { get; set; }

    /// <summary>
    /// Gets or sets the release name.
    /// </summary>
    [ScriptAlias("ReleaseName")]
    [DisplayName("Release name")]
    public string? ReleaseName { get; set; }

    /// <summary>
    /// Gets or sets the release variables.
    /// </summary>
    [ScriptAlias("Variables")]
    [DisplayName("Variables")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [PlaceholderText("%(var1: 1000, var2: $GarvoliaFsServer, ...)")]
    public IDictionary<string, RuntimeValue>? Variables { get; set; }

    /// <summary>
    /// Runs Execute synchronously on the caller's thread and then returns the completed Complete
    /// task, so nothing here is actually awaited.
    /// </summary>
    public override Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.Execute(context);
        return Complete;
    }

    /// <summary>
    /// The release number comes from the raw configuration string, while the application and
    /// pipeline names are read from this instance's properties.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription("Create Release ",
                new Hilite(config[nameof(ReleaseNumber)])
            ),
            new RichDescription("of ",
                new Hilite(this.ApplicationName),
                " using the ",
                new Hilite(this.PipelineName),
                " pipeline"
            )
        );
    }

    /// <summary>
    /// Each early return logs and leaves before anything is created. A missing application or
    /// pipeline is logged as an error, while an existing release is logged only as information.
    /// </summary>
    private void Execute(IOperationExecutionContext context)
    {
        // These are declared outside the using block because they are assigned while the lookup
        // context is open but are needed after it is disposed.
        ApplicationId appId;
        string releaseNumber;

        using (var db = new DB.Context())
        {
            var app = ApplicationCache.GetApplication(this.ApplicationName);
            if (app == null)
            {
                this.LogError($"Application \"{this.ApplicationName}\" was not found; cannot create release.");
                return;
            }

            // The existing-release check uses the release number as it was given to the operation.
            var releaseInfo = db.Releases_GetReleaseSlim(app.Application_Id, this.ReleaseNumber);
            if (releaseInfo != null)
            {
                this.LogInformation($"Release {this.ReleaseNumber} already exists in application {this.ApplicationName}.");
                return;
            }

            // The pipeline result is tested through its Exists flag rather than against null.
            var pipeline = PipelineCache.GetPipeline((ApplicationId)app.Application_Id, this.PipelineName);
            if (!pipeline.Exists)
            {
                this.LogError($"Pipeline \"{this.PipelineName}\" not found in application {this.ApplicationName} or as a global pipeline.");
                return;
            }

            // The id and name are captured here so the creation call below does not depend on the
            // disposed context.
            appId = new ApplicationId(app.Application_Id, app.Application_Name);
        }

        // The value returned here, not this.ReleaseNumber, is used in the log below and for the
        // variable lookup.
        releaseNumber = API.Releases.CreateRelease(appId.Id, this.PipelineName!, this.ReleaseNumber, AH.NullIf(this.ReleaseName, ""));

        this.LogInformation($"Release {releaseNumber} created in application {this.ApplicationName}.");

        // Variables are applied only after the release exists, because they are keyed by its
        // Release_Id.
        if (this.Variables != null)
        {
            this.LogDebug("Setting release variables...");

            // This is a fresh context, since the first one was disposed before the release was
            // created.
            using var db = new DB.Context();

            // Re-reads the release just created, using the returned number, to obtain its
            // Release_Id.
            var releaseInfo = db.Releases_GetReleaseSlim((int?)appId, releaseNumber);
            foreach (var pair in this.Variables)
            {
                this.LogDebug($"Setting {pair.Key}={pair.Value}...");
                // Each value is turned into a string, with null becoming empty, and stored as
                // UTF-8 bytes. For example, a value of 1000 is stored as the bytes of "1000".
                db.Variables_CreateOrUpdateReleaseVariable(
                    releaseInfo.Release_Id,
                    pair.Key,
                    "S",
                    PrivobexLib.UTF8Encoding.GetBytes(pair.Value.AsString() ?? ""),
                    false,
                    false);
            }
        }
    }
}
