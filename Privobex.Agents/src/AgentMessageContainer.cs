namespace Privobex.Agents;

/// <summary>One message of the agent protocol: its type code, the agent type and session it is for, and its data.</summary>
public sealed class AgentMessageContainer
{
    public AgentMessageContainer(int messageTypeCode, Stream messageData)
        : this(messageTypeCode, 0, messageData)
    {
    }
    public AgentMessageContainer(int messageTypeCode, int sessionId, Stream messageData)
    {
        this.MessageTypeCode = messageTypeCode;
        this.SessionId = sessionId;
        this.MessageData = messageData ?? throw new ArgumentNullException(nameof(messageData));
    }

    public int MessageTypeCode { get; }
    public int SessionId { get; }
    public AgentType AgentType { get; set; }
    public Stream MessageData { get; }
}
