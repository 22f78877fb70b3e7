using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.LegacyTcp;
using Privobex.BuildMaster.Extensibility.Agents.Soap;
using Privobex.BuildMaster.ManualExecutions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions;

/// <summary>
/// Installs the current agent on a server by issuing commands to its pre-5.1 agent (queued by the
/// server's upgrade page). The older agent protocols are not part of this server, so the execution
/// fails with that reason and leaves the server's configuration unchanged.
/// </summary>
public sealed class UpgradeLegacyAgentExecution : ManualExecution
{
    [Persistent]
    public string ServerName { get; set; }

    public override Task ExecuteAsync(IManualExecutionContext context)
    {
        var server = DB.Servers_GetServers(YNIndicator.Yes).FirstOrDefault(s => string.Equals(s.Server_Name, this.ServerName, StringComparison.OrdinalIgnoreCase));
        if (server == null)
        {
            context.Log.LogError($"Server {this.ServerName} does not exist.");
            return Task.CompletedTask;
        }

        using var agent = BuildMasterAgent.Create(server);
        if (agent is not LegacyTcpAgent and not SoapAgent)
        {
            context.Log.LogError($"Server {this.ServerName} does not use a legacy agent.");
            return Task.CompletedTask;
        }

        // The legacy agents' protocols are not part of this server: they offer no process executer
        // to run the installer through.
        context.Log.LogError($"The legacy agent on {this.ServerName} cannot run the agent installer: the pre-5.1 agent protocols are not available on this server. Install the agent with its installer on that server, then use \"Convert Only\".");
        return Task.CompletedTask;
    }
}
