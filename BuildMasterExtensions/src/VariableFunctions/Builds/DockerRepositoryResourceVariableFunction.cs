/*
 * Returns the name of the Docker repository resource stored on a build record. This is the same
 * field that DockerRepository falls back to when no resource name is given.
 */
using System.ComponentModel;
using System.Data.Common;
using System.Linq.Expressions;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("DockerRepositoryResource")]
    [Description("Docker Repository Resource for the current or specified build")]
    [Tag("builds")]
    public sealed class DockerRepositoryResourceVariableFunction : BuildInfoVariableFunction
    {
        protected override object EvaluateScalar(Builds_Extended build)
        {
            return build.DockerRepository_Name;
        }
    }
}
