namespace Privobex.Agents.Connections;

/// <summary>Plain frame body: agent type (byte), message type code (Int32), then the message data.</summary>
internal sealed class StandardMessageFormatter : MessageFormatter
{
    public StandardMessageFormatter() : this(1000)
    {
    }
    public StandardMessageFormatter(int protocolVersion)
    {
        this.ProtocolVersion = protocolVersion;
    }

    public int ProtocolVersion { get; }

    public override Stream GetOutgoingMessageStream(AgentType agentType, int messageTypeCode, Stream messageData)
    {
        var body = new MemoryStream();
        body.WriteByte((byte)agentType);
        body.Write(BitConverter.GetBytes(messageTypeCode), 0, 4);
        messageData.CopyTo(body);
        body.Position = 0;
        return body;
    }
    public override AgentMessageContainer GetIncomingMessage(Stream messageBody)
    {
        var header = new byte[5];
        if (messageBody.ReadBlock(header, 0, 5) != 5)
            throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

        var data = new MemoryStream();
        messageBody.CopyTo(data);
        data.Position = 0;
        return new AgentMessageContainer(BitConverter.ToInt32(header, 1), data)
        {
            AgentType = (AgentType)header[0]
        };
    }
}
