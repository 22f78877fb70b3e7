/*
 * Returns the scope text of the CI build info attached to a build, or null when the build has
 * none. The build record itself comes from the BuildInfoVariableFunction base.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Builds
{
    [ScriptAlias("CIProjectScope")]
    [Description("Name of the CI Project scope (e.g. Jenkins Branch, TeamCity BuildConfiguration) associated with the current or specified build")]
    [Tag("builds")]
    public sealed class CIProjectScopeVariableFunction : BuildInfoVariableFunction
    {
         protected override object EvaluateScalar(Builds_Extended build)
         {         
            return build.CIBuildInfo?.Scope_Text;
        }
    }
}
