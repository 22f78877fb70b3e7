/*
 * Returns the Git repository name stored on the build record that the BuildInfoVariableFunction
 * base supplies, unchanged.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("Repository")]
    [Description("Git repository name the current or specified build")]
    [Tag("builds")]
    public sealed class GitRepositoryVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            return build.GitRepository_Name;
        }
    }
}
