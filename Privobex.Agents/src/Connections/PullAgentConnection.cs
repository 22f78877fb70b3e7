namespace Privobex.Agents.Connections;

/// <summary>
/// Framing of a pull connection after its handshake: each message is an Int32 length followed by
/// the session id (Int32), the agent type (byte), the message type code (Int32) and the data.
/// </summary>
internal abstract class PullAgentConnection : AgentConnection
{
    private const int HeaderLength = 9;

    protected PullAgentConnection(Stream stream) : base(stream)
    {
    }

    public virtual async Task SendMessageAsync(AgentMessageContainer message, CancellationToken cancellationToken)
    {
        if (!this.IsConnected)
            throw new InvalidOperationException("The channel is not connected.");

        try
        {
            var data = message.MessageData;
            var header = new byte[4 + HeaderLength];
            BitConverter.GetBytes(HeaderLength + (int)(data.Length - data.Position)).CopyTo(header, 0);
            BitConverter.GetBytes(message.SessionId).CopyTo(header, 4);
            header[8] = (byte)message.AgentType;
            BitConverter.GetBytes(message.MessageTypeCode).CopyTo(header, 9);

            await this.Stream.WriteAsync(header, 0, header.Length, cancellationToken).ConfigureAwait(false);
            await data.CopyToAsync(this.Stream, 81920, cancellationToken).ConfigureAwait(false);
            await this.Stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            message.MessageData.Dispose();
        }
    }
    /// <summary>Returns null when the other side closed the connection.</summary>
    public async Task<AgentMessageContainer> ReceiveMessageAsync(CancellationToken cancellationToken)
    {
        if (!this.IsConnected)
            throw new InvalidOperationException("The channel is not connected.");

        var lengthBytes = new byte[4];
        int read = await this.Stream.ReadBlockTimeoutAsync(lengthBytes, 0, 4, cancellationToken).ConfigureAwait(false);
        if (read == 0)
            return null;
        if (read != 4)
            throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

        var length = BitConverter.ToInt32(lengthBytes, 0);
        if (length < HeaderLength)
            throw new AgentConnectionException(AgentConnectionError.UnexpectedData);

        var body = new byte[length];
        if (await this.Stream.ReadBlockTimeoutAsync(body, 0, length, cancellationToken).ConfigureAwait(false) != length)
            throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

        var sessionId = BitConverter.ToInt32(body, 0);
        var agentType = (AgentType)body[4];
        var typeCode = BitConverter.ToInt32(body, 5);
        return new AgentMessageContainer(typeCode, sessionId, new MemoryStream(body, HeaderLength, length - HeaderLength, false))
        {
            AgentType = agentType
        };
    }
}
