using Privobex.Agents.Commands;
using Privobex.Agents.Connections;

namespace Privobex.Agents;

/// <summary>
/// Client of an agent service (one <see cref="AgentType"/>) on a Privobex agent host, reached by
/// dialling out (push) or through a <see cref="PrivobexPullAgentServer"/>. Jobs run on the agent.
/// </summary>
public sealed class PrivobexAgentClient : PrivobexAgentClientBase, IRemoteJobExecuter
{
    public PrivobexAgentClient(AgentType agentType, AgentEndpoint endpoint, string instanceId = null)
        : base(agentType, endpoint, instanceId, new PushConnectionFactory())
    {
    }
    internal PrivobexAgentClient(AgentType agentType, AgentEndpoint endpoint, PrivobexPullAgentServer pullServer)
        : base(agentType, endpoint, null, pullServer)
    {
    }

    public Task<object> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken)
    {
        if (job == null)
            throw new ArgumentNullException(nameof(job));

        return this.ExecuteCommandAsync(new ExecuteJobCommand(job), cancellationToken);
    }
}
