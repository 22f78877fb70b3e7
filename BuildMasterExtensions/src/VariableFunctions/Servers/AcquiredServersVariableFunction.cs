/*
 * Lists the names of the servers currently acquired for a given server role, read from the shared
 * resource pool manager instance.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Execution.ResourcePools;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Servers
{
    [ScriptAlias("AcquiredServers")]
    [Description("list of all of the servers acquired for a specified role")]
    [Tag("servers")]
    public sealed class AcquiredServersVariableFunction : VectorVariableFunction
    {
        [VariableFunctionParameter(0)]
        [DisplayName("roleName")]
        [Description("The name of the server role.")]
        public string Role { get; set; }

        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            // The role name is passed through unchecked. Each acquisition contributes its Name,
            // and the projection is deferred until enumeration.
            return ResourcePoolManager.Instance.GetAcquisitionsForRole(this.Role).Select(s => s.Name);
        }
    }
}
