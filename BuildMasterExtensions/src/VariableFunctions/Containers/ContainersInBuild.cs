/*
 * Lists the container images of the current build as maps with Name, Tag, Digest and Repository
 * keys. All containers of the build are fetched, then filtered in memory by the optional
 * repository argument. That argument is compared case-insensitively with each container's secure
 * resource name.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Containers
{
    [ScriptAlias("ContainersInBuild")]
    [Description("Gets a list of Docker images in the current build. Each returned element is a map: %(Name: SomeName, Tag: 1.2.3, Digest: sha1:3924abbeeea2162, Repository: repositoryName)")]
    [Tag("containers")]
    [Tag("builds")]
    public sealed class ContainersInBuild : VectorVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("repositoryName")]
        [Description("Optional name of the repository to filter by.")]
        public string RepositoryName { get; set; }

        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            if (context is not IBuildMasterContext bmContext || bmContext.BuildId == null)
                throw new System.NotSupportedException("This function can only be used in a context where a build is available.");

            // An empty or missing repository argument keeps every container; ToList runs the query
            // now rather than when the caller enumerates the result.
            return DB.Containers_GetContainers(Build_Id: bmContext.BuildId).Where(p => string.IsNullOrEmpty(this.RepositoryName) || string.Equals(this.RepositoryName, p.SecureResource_Name, System.StringComparison.OrdinalIgnoreCase)).Select(getValue).ToList();
            static RuntimeValue getValue(Containers_Extended container)
            {
                // Map keys are case-insensitive, so a script can read Digest or digest; a null
                // digest is stored as an empty string, while the other fields are passed as they
                // are.
                return new RuntimeValue(new Dictionary<string, RuntimeValue>(System.StringComparer.OrdinalIgnoreCase)
                {
                    ["Name"] = new RuntimeValue(container.Repository_Name),
                    ["Tag"] = new RuntimeValue(container.Tag_Name),
                    ["Digest"] = new RuntimeValue(container.Image_Digest ?? System.String.Empty),
                    ["Repository"] = new RuntimeValue(container.SecureResource_Name)
                });
            }
        }
    }
}
