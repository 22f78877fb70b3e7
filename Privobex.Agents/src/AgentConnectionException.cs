namespace Privobex.Agents;

/// <summary>A failure of the agent connection itself, as opposed to an error the agent reported.</summary>
[Serializable]
public sealed class AgentConnectionException : Exception
{
    public AgentConnectionException(string message) : this(AgentConnectionError.Unknown, message, null)
    {
    }
    public AgentConnectionException(AgentConnectionError reason) : this(reason, null, null)
    {
    }
    public AgentConnectionException(AgentConnectionError reason, string message) : this(reason, message, null)
    {
    }
    public AgentConnectionException(AgentConnectionError reason, Exception innerException) : this(reason, innerException?.Message, innerException)
    {
    }
    public AgentConnectionException(AgentConnectionError reason, string message, Exception innerException)
        : base(message ?? "Agent connection error: " + reason + ".", innerException)
    {
        this.Reason = reason;
    }

    public AgentConnectionError Reason { get; }
}
