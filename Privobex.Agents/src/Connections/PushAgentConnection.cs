using System.Security.Cryptography;
using Privobex.Agents.Hosting;

namespace Privobex.Agents.Connections;

/// <summary>
/// The agent's end of a connection a server dialled (the side <see cref="PushServerConnection"/>
/// talks to): answers the handshake, then reads framed commands, runs each one and sends its replies.
/// </summary>
/// <remarks>
/// Handshake: the server sends <see cref="AgentConnection.ProtocolGuid"/> and its Int32 minimum and
/// maximum protocol version; the agent answers with an <see cref="AgentEncryptionMode"/> byte (and,
/// for AES, a 16-byte IV), the Int32 protocol version and its version as four Int32 values. Frames
/// in both directions are an Int32 length and a <see cref="MessageFormatter"/> body.
/// </remarks>
internal sealed class PushAgentConnection : AgentConnection, IIncomingConnection
{
    /// <summary>The protocol this agent speaks.</summary>
    public const int AgentProtocolVersion = 2000;
    /// <summary>
    /// The version reported in the handshake: servers speak the connection-context protocol to
    /// agents of version 43 and later, and ask for environment information from version 48.
    /// </summary>
    public static readonly Version AgentVersion = new(48, 0, 0, 0);

    private readonly byte[] encryptionKey;
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private MessageFormatter formatter;

    public PushAgentConnection(Stream stream, byte[] encryptionKey)
        : base(stream)
    {
        this.encryptionKey = encryptionKey;
    }

    public async Task ReceiveHandshakeAsync(CancellationToken cancellationToken)
    {
        var bytes = new byte[24];
        if (await this.Stream.ReadBlockAsync(bytes, 0, 24, cancellationToken).ConfigureAwait(false) < 24)
            throw new AgentConnectionException(AgentConnectionError.IncompleteMessage, "Invalid handshake received.");
        if (new Guid(bytes.AsSpan(0, 16).ToArray()) != ProtocolGuid)
            throw new AgentConnectionException(AgentConnectionError.UnexpectedData, "Invalid handshake received.");
        if (BitConverter.ToInt32(bytes, 16) > AgentProtocolVersion || BitConverter.ToInt32(bytes, 20) < AgentProtocolVersion)
            throw new AgentConnectionException(AgentConnectionError.NegotiationFailed, "Invalid handshake received: unsupported protocol version.");

        var reply = new MemoryStream();
        if (this.encryptionKey != null)
        {
            var iv = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(iv);
            reply.WriteByte((byte)AgentEncryptionMode.AesCbc256);
            reply.Write(iv, 0, iv.Length);
            this.formatter = MessageFormatter.CreateAes(AgentProtocolVersion, this.encryptionKey, iv);
        }
        else
        {
            reply.WriteByte((byte)AgentEncryptionMode.Unencrypted);
            this.formatter = MessageFormatter.CreateStandard(AgentProtocolVersion);
        }

        reply.WriteInt32(AgentProtocolVersion);
        foreach (var part in new[] { AgentVersion.Major, AgentVersion.Minor, AgentVersion.Build, AgentVersion.Revision })
            reply.WriteInt32(part);

        await this.Stream.WriteAsync(reply.GetBuffer(), 0, (int)reply.Length, cancellationToken).ConfigureAwait(false);
        await this.Stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        this.IsConnected = true;
    }

    /// <summary>
    /// Reads commands until the server closes the connection; commands run concurrently. A frame
    /// that can't be read (for example one encrypted with another key) ends the connection.
    /// </summary>
    public async Task ServeAsync()
    {
        try
        {
            var lengthBytes = new byte[4];
            while (await this.Stream.ReadBlockAsync(lengthBytes, 0, 4).ConfigureAwait(false) == 4)
            {
                var length = BitConverter.ToInt32(lengthBytes, 0);
                if (length < 0)
                    throw new AgentConnectionException(AgentConnectionError.UnexpectedData);
                var body = new byte[length];
                if (await this.Stream.ReadBlockAsync(body, 0, length).ConfigureAwait(false) != length)
                    throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

                var message = this.formatter.GetIncomingMessage(new MemoryStream(body, false));
                var run = AgentCommandRunner.Receive(message.MessageTypeCode, message.MessageData);
                _ = Task.Run(() => run((typeCode, data) => this.SendAsync(message.AgentType, typeCode, data)));
            }
        }
        finally
        {
            this.Dispose();
        }
    }

    private async Task SendAsync(AgentType agentType, int typeCode, Stream data)
    {
        await this.sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            // Formatted under the lock: an AES formatter numbers the messages in the order they go out.
            byte[] frame;
            using (var body = this.formatter.GetOutgoingMessageStream(agentType, typeCode, data))
            {
                frame = new byte[4 + body.Length];
                BitConverter.GetBytes((int)body.Length).CopyTo(frame, 0);
                body.ReadBlock(frame, 4, (int)body.Length);
            }

            await this.Stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
            await this.Stream.FlushAsync().ConfigureAwait(false);
        }
        catch (Exception) when (!this.IsConnected)
        {
            // The server has gone; the reply has no one to go to.
        }
        finally
        {
            this.sendLock.Release();
        }
    }
}
