/*
 * Returns the CI project name stored on the build record that the BuildInfoVariableFunction base
 * supplies, with no lookup or transformation.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("CIProject")]
    [Description("Name of the CI Project resource imported from a CI server for the current or specified BuildMaster build")]
    [Tag("builds")]
    public sealed class CIProjectVariableFunction : BuildInfoVariableFunction
    {
         protected override object EvaluateScalar(Builds_Extended build)
        {
            return build.CIProject_Name;
        }
    }
}
