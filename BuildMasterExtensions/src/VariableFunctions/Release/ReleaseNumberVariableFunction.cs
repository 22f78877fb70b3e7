/*
 * Returns the number of the release in the current BuildMaster context, and throws for any other
 * kind of context.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Release
{
    [ScriptAlias("ReleaseNumber")]
    [Description("release number of the current release, or \"0.0.0\" if no release number is in context")]
    [Tag("releases")]
    public sealed class ReleaseNumberVariableFunction : ScalarVariableFunction
    {
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (context is not IBuildMasterContext bmContext)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");

            // Unlike the other release functions here, a missing release yields this literal
            // instead of an empty string.
            return DB.Releases_GetReleaseSlimById(bmContext.ReleaseId)?.Release_Number ?? "0.0.0";
        }
    }
}
