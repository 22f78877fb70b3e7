/*
 * Turns the name of a Docker repository secure resource into its repository string. The name comes
 * from the resource argument or, when that is blank, from the Docker repository recorded on the
 * context's build. The resource is created through SecureResource using the context's resource
 * resolution context, and is then asked for its repository using the credential resolution
 * context. If no DockerRepository resource is produced, or it returns no repository, the resource
 * name itself is returned.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Extensions.SecureResources;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("DockerRepository")]
    [Description("the repository string of a specified Docker Repository secure resource")]
    [Tag("builds")]
    [Example(@"
# Get the Docker repository string based on the value in $DockerRepositoryResource (ex: proget.mycompany.com/internal-docker/my-docker-repository)
$DockerRepository

# Get the Docker repository based on Docker Repository Resource
$DockerRepository($DockerRepositoryResource);
")]
    [Note("This function should not be used when you need to get hte Docker repository string.  This is commonly used in Docker Compose files.")]
    public sealed class DockerRepositoryVariableFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0, Optional = true)]
        [ScriptAlias("resource")]
        [Description("The name of the Docker Repository resource. (Default: $DockerRepositoryResource)")]
        public string Resourcename { get; set; }

        protected override object EvaluateScalar(IVariableFunctionContext context)
        {
            var bmContext = context as Privobex.BuildMaster.IBuildMasterContext;

            if (bmContext == null)
            {
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this variable function");
            }

            // A whitespace-only argument counts as missing. The name taken from the build is
            // stored back into the Resourcename property, so the later steps and fallbacks use it.
            if (string.IsNullOrWhiteSpace(Resourcename))
            {
                if (bmContext.BuildId.HasValue)
                {
                    Resourcename = DB.Builds_GetBuildById(bmContext.BuildId).DockerRepository_Name;
                }
                else
                {
                    // Without an argument or a build in context there is nothing to resolve, so
                    // evaluation stops here.
                    throw new NotSupportedException("A Docker Repository Resource Name must be specified.");
                }
            }
            
            var containerResource =  SecureResource.Create(SecureResourceType.DockerRepository, Resourcename, bmContext.GetResourceResolutionContext()) as DockerRepository;

            if (containerResource != null)
            {
                return containerResource.GetRepository(bmContext.GetCredentialResolutionContext()) ?? Resourcename;
            }
            else
            {
                return Resourcename;
            }
        }
    }
}
