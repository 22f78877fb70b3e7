namespace Privobex.Agents;

/// <summary>The agent host answered, but does not run the requested agent type.</summary>
[Serializable]
public sealed class AgentUnavailableException : Exception
{
    public AgentUnavailableException(AgentType agentType)
        : base($"The {agentType} agent is not available on this server.")
    {
        this.AgentType = agentType;
    }

    public AgentType AgentType { get; }
}
