/*
 * Returns a Docker tag recorded for a build's Docker repository. Containers matching the
 * repository name and build ID are ordered by AddedToBuildIn_Execution_Id ascending, and the first
 * one's tag is taken; the result is null when none match.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("DockerTag")]
    [Description("Most recently associated Docker tag associated with the Docker Repository on the current or specified build")]
    [Tag("builds")]
    public sealed class DockerTagVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            var dockerRepoName = build.DockerRepository_Name;
            var buildId = build.Build_Id;

            // The other query filters are passed as null.
            return Privobex.BuildMaster.Data.DB.Containers_GetContainers(null, dockerRepoName, null, null, buildId).OrderBy(x=> x.AddedToBuildIn_Execution_Id).FirstOrDefault()?.Tag_Name;
        }
    }
}
