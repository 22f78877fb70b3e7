/*
 * Returns the last pull request ID stored on a build's configuration. It falls back to an empty
 * string when the build, its configuration or the ID is missing, so this function does not return
 * null.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("PullRequestId")]
    [Description("Most recent pull request created for the current or specified build")]
    [Tag("builds")]
    public sealed class GitPullRequestIdVariableFunction : BuildInfoVariableFunction
    {
       protected override object EvaluateScalar(Builds_Extended build)
       {
            var lastPullReqInfo = build?.BuildConfiguration?.GitLastPullReqId;    

            return lastPullReqInfo ?? string.Empty;
       }
    }
}
