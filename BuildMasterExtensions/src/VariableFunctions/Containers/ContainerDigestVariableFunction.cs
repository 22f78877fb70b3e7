/*
 * Returns the image digest of a container recorded for the current build, filtered by repository
 * name and optionally by tag and source. It needs a BuildMaster context with a build id and throws
 * otherwise.
 */
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Containers
{
    [ScriptAlias("ContainerDigest")]
    [Description("Gets the digest of a Docker image. The digest is from the image associated with the current build.")]
    [Tag("containers")]
    public sealed class ContainerDigestVariableFunction : ScalarVariableFunction
    {
        [ScriptAlias("repositoryName")]
        [VariableFunctionParameter(0)]
        public string RepositoryName { get; set; }

        [ScriptAlias("tag")]
        [VariableFunctionParameter(1, Optional = true)]
        public string Tag { get; set; }

        [ScriptAlias("sourceName")]
        [VariableFunctionParameter(2, Optional = true)]
        public string SourceName { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            if (!(context is IBuildMasterContext bmContext) || bmContext.BuildId == null)
                throw new System.NotSupportedException("This function can only be used in a context where where a build is available.");

            var repositoryName = this.RepositoryName;
            // Empty strings are turned into null, so an empty argument is passed to the query the
            // same way as an omitted one.
            var sourceName = AH.NullIf(this.SourceName, string.Empty);
            var tag = AH.NullIf(this.Tag, string.Empty);

            // Only the first matching container is read; no match, or a null digest, gives an
            // empty string.
            return DB.Containers_GetContainers(repositoryName, sourceName, tag, null, bmContext.BuildId)
                .FirstOrDefault()?.Image_Digest ?? string.Empty;
        }
    }
}
