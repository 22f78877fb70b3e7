/*
 * Attaches a package to the current build, choosing one of two paths by the format of the resolved
 * package source. For ProGetNativeApi it passes the package details to DB.Packages_CreatePackage.
 * For BuildMasterNativeApi it attaches through a BuildModel and logs the stored result. Any other
 * format fails the operation.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.PackageSources;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Packages;

[DisplayName("Attach Package")]
[Description("Attaches a package to a build.")]
[ScriptAlias("Attach-Package")]
[ScriptNamespace("Packages")]
public sealed class AttachPackageOperation : ExecuteOperation
{
    [Required]
    [ScriptAlias("Name")]
    [DisplayName("Package name")]
    [SuggestableValue(typeof(PackageNameSuggestionProvider))]
    public string? Name { get; set; }
    [ScriptAlias("Version")]
    [DisplayName("Version")]
    [PlaceholderText("latest")]
    public string? Version { get; set; }
    [ScriptAlias("Source")]
    [DisplayName("Package source")]
    [PlaceholderText("Default")]
    public string? PackageSourceName { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // An unknown source name fails the operation here with ExecutionFailureException, before
        // any format check.
        var source = await AhPackages.GetPackageSourceAsync(this.PackageSourceName, context, default)
            ?? throw new ExecutionFailureException($"Package source \"{this.PackageSourceName}\" was not found.");

        // This path reads BuildId through the context cast, passes the requested Version
        // unchanged, and returns before any of the logging below.
        if (source.SourceId.Format == PackageSourceIdFormat.ProGetNativeApi)
        {
            DB.Packages_CreatePackage(
                this.Name,
                this.PackageSourceName,
                this.Version,
                ((IBuildMasterContext)context).BuildId,
                context.ExecutionId,
                null,
                PackageTypes.FromPackageSource(source),
                null
            );
            return;
        }
        if (source.SourceId.Format != PackageSourceIdFormat.BuildMasterNativeApi)
        {
            throw new ExecutionFailureException($"Package source \"{this.PackageSourceName}\" has an invalid format: {source.SourceId.Format}.");
        }
        this.LogInformation("Attaching \"" + this.Name + "\" package to the current build...");

        // The context must implement IBuildMasterContext, or the cast throws InvalidCastException.
        // A run with no build logs an error and returns without throwing.
        var buildContext = (IBuildMasterContext)context;
        if (buildContext.BuildId is null)
        {
            this.LogError("This operation requires build in the current context.");
            return;
        }

        if (source == null)
        {
            this.LogError("Package source \"" + this.PackageSourceName + "\" was not found.");
            return;
        }

        this.LogDebug($"Using package source: {source}");

        var model = new BuildModel(buildContext.BuildId.Value);
        // The source's string form identifies it to the build model, which returns the id of the
        // attached package record.
        var packageId = await model.AttachPackageAsync(source.ToString()!, this.Name, this.Version, context.ExecutionId);
        // Reading the record back lets the log show the stored package name and version text
        // rather than the requested values, for example when Version was left blank.
        var attachedPackage = await DB.Packages_GetPackageAsync(packageId);

        this.LogInformation($"Package {attachedPackage.Package_Name} version {attachedPackage.Version_Text} attached to build.");
    }

    /// <summary>
    /// The summary names only the package; version and source are not shown.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        => new(
            new RichDescription(
                "Attach ",
                new Hilite((string?)config["Name"]),
                " package to build"
            )
        );
}
