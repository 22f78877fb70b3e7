/*
 * Returns the Git commit of a build as a string, or null when the build has no commit recorded.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("Commit")]
    [Description("Git commit hash for the current or specified build")]
    [Tag("builds")]
    public sealed class GitCommitVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            // The null-conditional call keeps a missing commit as null instead of throwing.
            var commit = build.GitCommit;
            return commit?.ToString();
        }
    }
}
