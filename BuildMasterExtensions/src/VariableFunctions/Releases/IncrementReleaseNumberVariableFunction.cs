/*
 * Computes the release number that would follow a given one under a release number scheme. The
 * scheme comes from the argument or, if that is absent, from the current application. The scheme
 * is validated before the next number is computed.
 */
using System.ComponentModel;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Releases;

[ScriptAlias("IncrementReleaseNumber")]
[Description("Returns the next release number that would be assigned.")]
[Privobex.Documentation.Tag("releases")]
public sealed class IncrementReleaseNumberVariableFunction : ScalarVariableFunction
{
    [VariableFunctionParameter(0)]
    [ScriptAlias("lastReleaseNumber")]
    [Description("The release number to increment.")]
    public string LastReleaseNumber { get; set; }
    [VariableFunctionParameter(1, Optional = true)]
    [ScriptAlias("releaseNumberScheme")]
    [Description("MajorMinor, MajorMinorRevision, or DateBased. If not specified, uses the release number scheme of the current application.")]
    public string ReleaseNumberScheme { get; set; }

    protected override object EvaluateScalar(IVariableFunctionContext context)
    {
        // Only a null argument falls back to the application's scheme. An empty string is not
        // null, so it goes on to validation. Having no project id, or an application with no
        // scheme, throws here.
        var scheme = this.ReleaseNumberScheme ?? (context.ProjectId != null ? GetReleaseNumberScheme(context.ProjectId.Value) : null) ?? throw new VariableFunctionArgumentException("Could not determine scheme.");

        ReleaseNumberSchemes.Validate(scheme);

        return API.Releases.GetNextReleaseNumber(this.LastReleaseNumber, scheme);
    }

    /// <summary>
    /// An application the cache does not know gives null, which makes the caller throw.
    /// </summary>
    private static string GetReleaseNumberScheme(int applicationId) => ApplicationCache.GetApplication(applicationId)?.ReleaseNumber_Scheme_Name;
}
