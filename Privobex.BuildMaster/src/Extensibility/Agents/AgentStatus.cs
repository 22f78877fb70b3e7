using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.Agents;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// The live status of a server's agent for the older server overview, decided as the server checker does.
/// </summary>
public static class AgentStatus
{
    /// <summary><see cref="Domains.ServerStatus.Ready"/> when the agent answers (its file system is reached), else <see cref="Domains.ServerStatus.Error"/>.</summary>
    public static string GetAgentStatus(this Agent agent, IHostedAgentContext context)
    {
        try
        {
            var fileOps = agent.GetService<IFileOperationsExecuter>();
            fileOps.GetBaseWorkingDirectoryAsync().GetAwaiter().GetResult();
            return Domains.ServerStatus.Ready;
        }
        catch
        {
            return Domains.ServerStatus.Error;
        }
    }
}
