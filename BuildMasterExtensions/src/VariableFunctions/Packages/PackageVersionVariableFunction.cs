/*
 * Returns the version of a package tied to the current build, or one part of it. Both entry points
 * require a BuildMaster context with a build id and share one private lookup. That lookup takes
 * the first active matching package, parses its version text as a universal package version and
 * returns the requested part.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.UPack;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Packages;

[ScriptAlias("PackageVersion")]
[Description("Gets the version of the specified package associated with the current build.")]
[Privobex.Documentation.Tag("packages")]
public sealed class PackageVersionVariableFunction : ScalarVariableFunction, IAsyncVariableFunction
{
    [ScriptAlias("packageName")]
    [VariableFunctionParameter(0)]
    public string PackageName { get; set; }
    /// <summary>
    /// This has positional index 2 although it is declared before VersionPart, which has index 1.
    /// The script order is therefore package name, part, source.
    /// </summary>
    [ScriptAlias("sourceName")]
    [VariableFunctionParameter(2, Optional = true)]
    [Description("The package source name; defaults to searching all package sources.")]
    public string SourceName { get; set; }
    [ScriptAlias("part")]
    [VariableFunctionParameter(1, Optional = true)]
    [Description("The version part, one of: 'full' (default), 'stable', 'pre-release', 'build'")]
    public string VersionPart { get; set; }

    public async ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context)
    {
        var stdContext = context as IBuildMasterContext;
        if (stdContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        return await this.EvaluateScalarAsync(stdContext);
    }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        var stdContext = context as IBuildMasterContext;
        if (stdContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        return EvaluateScalarAsync(stdContext).GetAwaiter().GetResult();
    }

    private async Task<string> EvaluateScalarAsync(IBuildMasterContext bmContext)
    {
        // Only a package whose Active_Indicator is true is taken. An empty source name becomes
        // null before the query.
        var package = (await DB.Packages_GetPackagesAsync(bmContext.BuildId, this.PackageName, this.SourceName.NullIf(string.Empty)))
            .FirstOrDefault(p => (bool)p.Active_Indicator);

        if (package == null)
            return string.Empty;

        var version = UniversalPackageVersion.Parse(package.Version_Text);

        // The part text is lowercased before matching. Both full and any unrecognised text return
        // the whole version. For 1.2.3-beta.1+build.5, stable gives 1.2.3, pre-release gives
        // beta.1 and build gives build.5.
        return AH.CoalesceString(this.VersionPart, "full").ToLowerInvariant() switch
        {
            "build" => version.Build,
            "pre-release" => version.Prerelease,
            "stable" => new UniversalPackageVersion(version.Major, version.Minor, version.Patch).ToString(),
            _ => version.ToString()
        };
    }
}
