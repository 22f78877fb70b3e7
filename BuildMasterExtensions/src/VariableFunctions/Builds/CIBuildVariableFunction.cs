/*
 * Returns the identifier of the CI build linked to a build, reading CIBuild_Id directly off the
 * build record that the BuildInfoVariableFunction base supplies.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("CIBuild")]
    [Description("Identifier of the build imported from a CI server for the current or specified BuildMaster build")]
    [Tag("builds")]
    public sealed class CIBuildVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            return build.CIBuild_Id;
        }
    }
}
