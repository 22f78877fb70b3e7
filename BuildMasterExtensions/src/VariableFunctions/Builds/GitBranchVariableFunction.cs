/*
 * Returns the Git branch name stored on the build record that the BuildInfoVariableFunction base
 * supplies, with no further lookup.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("Branch")]
    [Description("Git branch for the current or specified build")]
    [Tag("builds")]
    public sealed class GitBranchVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            return build.GitBranch_Name;
        }
    }
}
