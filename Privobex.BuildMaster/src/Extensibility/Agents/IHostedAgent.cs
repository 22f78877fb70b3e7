namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// An agent of the older model that is installed on the remote server (the pre-5.1 self-hosted and
/// IIS-hosted agents) and reports what it has loaded there.
/// </summary>
public interface IHostedAgent
{
    IHostedAgentInfo GetHostedAgentInfo(IHostedAgentContext context);
    void Restart(IHostedAgentContext context);
}
