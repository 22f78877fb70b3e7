/*
 * Returns the CI build number recorded for a build, or null when the build has no CI build info.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("CIBuildNumber")]
    [Description("Number of the build imported from a CI server for the current or specified BuildMaster build")]
    [Tag("builds")]
    public sealed class CIBuildNumberVariableFunction : BuildInfoVariableFunction
    {
        /// <summary>
        /// The build is handed in by the BuildInfoVariableFunction base; only the choice of field
        /// lives here.
        /// </summary>
        protected override object EvaluateScalar(Builds_Extended build)
        {         
            return build.CIBuildInfo?.CIBuild_Number;
        }
    }
}
