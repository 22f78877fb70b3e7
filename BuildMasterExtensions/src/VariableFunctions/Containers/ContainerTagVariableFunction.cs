/*
 * Script function that looks up the tag of a container recorded for the current build, by
 * repository name and an optional source name. It rejects contexts without a build, queries the
 * database for matching containers and returns the first one's tag.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Containers
{
    [ScriptAlias("ContainerTag")]
    [Description("Gets the tag of the specified Docker image associated with the current build.")]
    [Tag("containers")]
    public sealed class ContainerTagVariableFunction : ScalarVariableFunction
    {
        [ScriptAlias("repositoryName")]
        [VariableFunctionParameter(0)]
        public string RepositoryName { get; set; }

        [ScriptAlias("sourceName")]
        [VariableFunctionParameter(1, Optional = true)]
        public string SourceName { get; set; }

        /// <summary>
        /// Requires a build in context; returns the tag of the first matching image, or an empty
        /// string when none match.
        /// </summary>
        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            // A context of the right type that has no build id fails the same way as a context of
            // the wrong type.
            if (!(context is IBuildMasterContext bmContext) || bmContext.BuildId == null)
                throw new System.NotSupportedException("This function can only be used in a context where where a build is available.");

            var repositoryName = this.RepositoryName;
            // An empty source name is passed as null, so empty and omitted are treated alike.
            var sourceName = AH.NullIf(this.SourceName, string.Empty);

            // If several containers match, the query's row order decides which tag is returned.
            return DB.Containers_GetContainers(repositoryName, sourceName, Build_Id: bmContext.BuildId)
                .FirstOrDefault()?.Tag_Name ?? string.Empty;
        }
    }
}
