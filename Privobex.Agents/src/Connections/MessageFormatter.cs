namespace Privobex.Agents.Connections;

/// <summary>Turns message containers into frame bodies and back; the Int32 frame length is written by the connection.</summary>
internal abstract class MessageFormatter
{
    public static MessageFormatter CreateStandard(int protocolVersion) => new StandardMessageFormatter(protocolVersion);
    public static MessageFormatter CreateAes(int protocolVersion, byte[] key, byte[] initialIV) => new AesMessageFormatter(key, initialIV, protocolVersion);

    /// <summary>Returns a readable stream, positioned at 0, holding the frame body; the caller disposes it.</summary>
    public abstract Stream GetOutgoingMessageStream(AgentType agentType, int messageTypeCode, Stream messageData);
    public abstract AgentMessageContainer GetIncomingMessage(Stream messageBody);
}
