/*
 * Returns the hex-encoded SHA1 hash from the initial metadata of a package tied to the current
 * build. The synchronous and asynchronous entry points each require a BuildMaster context with a
 * build id, then share one private lookup. The synchronous path blocks until that lookup finishes.
 * The package name is required and the source name is optional.
 */
using System.ComponentModel;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Packages;

[ScriptAlias("PackageHash")]
[Description("Gets the hex-encoded SHA1 hash of a package. The hash is from the version of the package associated with the current build.")]
[Privobex.Documentation.Tag("packages")]
public sealed class PackageHashVariableFunction : ScalarVariableFunction, IAsyncVariableFunction
{
    [ScriptAlias("packageName")]
    [VariableFunctionParameter(0)]
    public string PackageName { get; set; }
    [ScriptAlias("sourceName")]
    [VariableFunctionParameter(1, Optional = true)]
    public string SourceName { get; set; }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        var stdContext = context as IBuildMasterContext;
        if (stdContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        // Blocks the calling thread on the shared asynchronous lookup.
        return this.EvaluateScalarAsync(stdContext).GetAwaiter().GetResult();
    }

    public async ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context)
    {
        var stdContext = context as IBuildMasterContext;
        if (stdContext?.BuildId == null)
            throw new NotSupportedException("This function can only be used in a context where where a build is available.");

        return await this.EvaluateScalarAsync(stdContext);
    }

    private async Task<string> EvaluateScalarAsync(IBuildMasterContext stdContext)
    {
        // An empty source name becomes null before the query. Only the first matching package is
        // used.
        var package = (await DB.Packages_GetPackagesAsync(stdContext.BuildId, this.PackageName, this.SourceName.NullIf(string.Empty))).FirstOrDefault();

        // No package, or a package with no stored hash, gives an empty string. Otherwise
        // Convert.ToHexString writes two uppercase hex characters per byte, so a 20-byte SHA1
        // gives 40 characters.
        return package?.InitialMetadata_SHA1_Bytes == null ? string.Empty : Convert.ToHexString(package.InitialMetadata_SHA1_Bytes);
    }
}
