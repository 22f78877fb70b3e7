/*
 * Reads one named property from the metadata of a package tied to the current build and returns it
 * as text. Both entry points apply the same build-context check and share one private lookup. That
 * lookup opens a database context, finds the first matching package and builds a package info
 * model from it. Every miss along the way ends in an empty string.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.DataModels;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Packages;

[ScriptAlias("PackageProperty")]
[Description("Gets a value from the metadata of a package. The property is from the version of the package associated with the current build.")]
[Privobex.Documentation.Tag("packages")]
public sealed class PackagePropertyVariableFunction : ScalarVariableFunction, IAsyncVariableFunction
{
    [ScriptAlias("packageName")]
    [VariableFunctionParameter(0)]
    public string PackageName { get; set; }
    [ScriptAlias("packageProperty")]
    [VariableFunctionParameter(1)]
    public string PackageProperty { get; set; }
    [ScriptAlias("sourceName")]
    [VariableFunctionParameter(2, Optional = true)]
    public string SourceName { get; set; }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        var bmContext = context as IBuildMasterContext;
        if (bmContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        // Blocks the calling thread until the shared asynchronous lookup completes.
        return this.EvaluateScalarAsync(bmContext).GetAwaiter().GetResult();
    }

    public async ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context)
    {
        var bmContext = context as IBuildMasterContext;
        if (bmContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        return await this.EvaluateScalarAsync(bmContext);
    }

    private async Task<string> EvaluateScalarAsync(IBuildMasterContext bmContext)
    {
        // One database context serves both the package query and the building of the package info.
        // It is disposed when the method returns, on every path.
        using (var db = new BuildMaster.Data.DB.Context())
        {
            // An empty source name becomes null before the query, and the first matching package
            // is taken.
            var package = (await db.Packages_GetPackagesAsync(bmContext.BuildId, this.PackageName, this.SourceName.NullIf(string.Empty))).FirstOrDefault();
            if (package == null)
                return string.Empty;

            var packageInfo = await DataModels.PackageInfo.CreateAsync(package, db); // the build model's PackageInfo, not the older one of the enclosing namespace
            // The property name is looked up as given in AllProperties. A name that is not present
            // returns an empty string.
            if (!packageInfo.Package.AllProperties.TryGetValue(this.PackageProperty, out object value))
                return string.Empty;

            // A key that is present but holds null also gives an empty string. Any other value is
            // turned into text with ToString.
            return value?.ToString() ?? string.Empty;
        }
    }
}
