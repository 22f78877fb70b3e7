/*
 * Client end of a push-style agent connection: it negotiates the protocol and the encryption over
 * a raw stream, then exchanges length-prefixed message frames. SendHandshakeAsync must run first,
 * because it picks the message formatter, sets ProtocolVersion and sets IsConnected, and both
 * sending and receiving refuse to work until IsConnected is true. ExecuteCommandAsync records each
 * request in pendingRequests under its message id before sending, then waits on that entry's
 * completion source; the table is shared with the processor started by
 * StartProcessingIncomingMessages. PostCommandAsync sends without waiting, sendLock serializes all
 * writes, and HandleDroppedConnection faults every waiting request with the exception that later
 * calls rethrow.
 */
using System.Collections.Concurrent;
using System.Net.Security;
using Privobex.Agents.Commands;
using Privobex.IO;

namespace Privobex.Agents.Connections;

internal sealed class PushServerConnection : AgentConnection, IServerConnection, IMessageReceiver
{
    /// <summary>
    /// Requests awaiting a reply, keyed by message id. Entries are added before the send and
    /// removed on send failure, on cancellation or when the wait ends.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests = [];
    /// <summary>
    /// Lets only one writer in at a time, so the length prefix and body of two frames never
    /// interleave on the stream.
    /// </summary>
    private readonly SemaphoreSlim sendLock = new(1, 1);
    /// <summary>
    /// Set once the connection drops; later ExecuteCommandAsync and PostCommandAsync calls rethrow
    /// it instead of writing.
    /// </summary>
    private Exception? droppedConnectionException;
    private bool disposed;
    /// <summary>
    /// Starts as the standard formatter and is replaced during the handshake once the encryption
    /// mode and protocol version are known.
    /// </summary>
    private MessageFormatter messageFormatter = new StandardMessageFormatter();

    public PushServerConnection(Stream stream) : base(stream)
    {
    }

    public int SessionId { get; private set; }
    public int? ProtocolVersion { get; private set; }
    public Version? ServerVersion { get; private set; }

    public async Task<object?> ExecuteCommandAsync(AgentCommand command, AgentType agentType, CancellationToken cancellationToken)
    {
        try
        {
            if (this.droppedConnectionException != null)
                throw this.droppedConnectionException;

            // Keeps an id already set on the command and otherwise assigns a new one, so the reply
            // can be matched to pending by that id.
            var messageId = command.Id ??= Guid.NewGuid();
            var pending = new PendingRequestMessage(messageId, command);

            var buffer = new TemporaryStream();
            try
            {
                command.SerializeInternal(buffer);

                buffer.Position = 0;
                // The wire type code comes from the command class's AgentCommandAttribute, so
                // every command class sent here must carry that attribute.
                var container = new AgentMessageContainer(((AgentCommandAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(AgentCommandAttribute))!).MessageTypeCode, buffer)
                {
                    AgentType = agentType
                };

                // Registered before sending, so a reply that arrives right after the write still
                // finds its entry.
                this.pendingRequests.TryAdd(messageId, pending);
                // On cancellation, CancelPendingRequest cancels the wait and removes the entry;
                // disposing the registration after the wait keeps a later cancellation from acting
                // on it.
                using (cancellationToken.Register(this.CancelPendingRequest, pending, false))
                {
                    try
                    {
                        await this.SendMessageAsync(container, cancellationToken).ConfigureAwait(false);
                    }
                    catch
                    {
                        // The send failed, so the entry is dropped before rethrowing.
                        this.pendingRequests.TryRemove(messageId, out _);
                        throw;
                    }

                    try
                    {
                        // Yields the object the completion source is given, or throws its
                        // exception or cancellation.
                        return await pending.CompletionSource.Task.ConfigureAwait(false);
                    }
                    finally
                    {
                        this.pendingRequests.TryRemove(messageId, out _);
                    }
                }
            }
            catch
            {
                // On success, SendMessageAsync has already disposed the buffer as the container's
                // MessageData; this covers failures, including those before the send.
                buffer.Dispose();
                throw;
            }
        }
        finally
        {
            // The command is disposed on every path, whether the call succeeded or failed.
            if (command is IDisposable d)
                d.Dispose();
        }
    }
    public async Task PostCommandAsync(AgentCommand command, AgentType agentType)
    {
        try
        {
            if (this.droppedConnectionException != null)
                throw this.droppedConnectionException;

            var buffer = new TemporaryStream();
            AgentMessageContainer container;
            try
            {
                command.SerializeInternal(buffer);
            }
            catch (Exception ex)
            {
                // set exception on pending messages, this way the sender knows something has failed
                if (command.Id != null)
                    this.pendingRequests.GetValueOrDefault(command.Id.Value)?.CompletionSource?.TrySetException(ex);

                // The buffer is then released and the method returns normally, so the caller of
                // PostCommandAsync sees no error.
                buffer.Dispose();
                return;
            }

            buffer.Position = 0;
            container = new AgentMessageContainer(((AgentCommandAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(AgentCommandAttribute))!).MessageTypeCode, buffer)
            {
                AgentType = agentType
            };

            // Once the message is built, posting cannot be cancelled: it waits for the send lock
            // with no token.
            await this.SendMessageAsync(container, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            if (command is IDisposable d)
                d.Dispose();
        }
    }

    /// <summary>
    /// Hands this receiver and the shared pendingRequests table to CommandResponseProcessor;
    /// PushConnectionFactory calls this only after the handshake.
    /// </summary>
    public void StartProcessingIncomingMessages() => CommandResponseProcessor.StartProcessingIncomingMessages(this, this.pendingRequests);

    /// <summary>
    /// Reads one frame: a 4-byte length, then that many body bytes, decoded by the current
    /// formatter. A null return means the stream was disposed or the peer closed the connection
    /// before a new frame.
    /// </summary>
    public async Task<AgentMessageContainer> ReceiveMessageAsync(CancellationToken cancellationToken = default)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(PushServerConnection));
        if (!this.IsConnected)
            throw new InvalidOperationException("The channel is not connected.");

        var lengthBytes = new byte[4];

        int bytesRead;
        try
        {
            // The header wait is not tied to the caller's token, and a cancellation from the timed
            // read is reported as a TimeoutException.
            bytesRead = await this.Stream.ReadBlockTimeoutAsync(lengthBytes, 0, 4, CancellationToken.None).ConfigureAwait(false);
        }
        catch (OperationCanceledException ex)
        {
            throw new TimeoutException("Connection timed out while receiving message header.", ex);
        }
        catch (ObjectDisposedException)
        {
            // The channel has been disposed, and pending reads may throw this exception.
            return null!;
        }

        // Zero bytes means the peer closed the stream between frames, so this is raised as a
        // disconnect rather than an error.
        if (bytesRead == 0)
        {
            this.OnDisconnected(true);
            return null!;
        }
        // A header of 1 to 3 bytes means the stream ended in the middle of a frame.
        if (bytesRead != lengthBytes.Length)
            throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

        try
        {
            int length = BitConverter.ToInt32(lengthBytes, 0);

            // Negative lengths are rejected before anything is allocated; a length of 0 gives an
            // empty chunk array, skips the loop and yields an empty body.
            if (length < 0)
                throw new AgentConnectionException(AgentConnectionError.UnexpectedData);

            // Read the body in chunks so that memory grows only with the data actually received.
            var body = new MemoryStream();
            // Example: a length of 200000 uses an 81920-byte chunk and reads 81920, 81920 and then
            // 36160 bytes, while a length of 100 allocates only 100 bytes.
            var chunk = new byte[Math.Min(length, 81920)];
            int remaining = length;
            while (remaining > 0)
            {
                int requested = Math.Min(remaining, chunk.Length);
                bytesRead = await this.Stream.ReadBlockTimeoutAsync(chunk, 0, requested, cancellationToken).ConfigureAwait(false);
                // Any short read ends the frame with IncompleteMessage rather than retrying.
                if (bytesRead != requested)
                    throw new AgentConnectionException(AgentConnectionError.IncompleteMessage);

                body.Write(chunk, 0, bytesRead);
                remaining -= bytesRead;
            }

            // The body is wrapped read-only over the MemoryStream's own buffer without copying,
            // limited to the bytes actually written.
            var container = this.messageFormatter.GetIncomingMessage(new MemoryStream(body.GetBuffer(), 0, (int)body.Length, false));
            // For protocol 1000 the agent type byte is prepended to the payload: a 10-byte
            // MessageData becomes an 11-byte stream that starts with that byte, and the returned
            // container carries only the type code and this stream.
            if (this.ProtocolVersion == 1000)
            {
                var oldBody = new MemoryStream((int)container.MessageData.Length + 1);

                oldBody.WriteByte((byte)container.AgentType);
                container.MessageData.CopyTo(oldBody);
                oldBody.Position = 0;
                return new AgentMessageContainer(container.MessageTypeCode, oldBody);
            }
            else
            {
                return container;
            }
        }
        catch (OperationCanceledException ex)
        {
            throw new TimeoutException("Connection timed out while receiving message body.", ex);
        }
    }

    /// <summary>
    /// Sends ProtocolGuid followed by the Int32 values 1000 and 2000, reads the server's encryption
    /// mode and switches to TLS or AES if asked. It then reads an Int32 and a 16-byte server
    /// version, which together settle ProtocolVersion.
    /// </summary>
    public async Task SendHandshakeAsync(AgentEndpoint endpoint)
    {
        if (this.disposed)
            throw new ObjectDisposedException(nameof(PushServerConnection));

        var ms = new MemoryStream();
        var bw = new BinaryWriter(ms);
        bw.Write(ProtocolGuid.ToByteArray());
        bw.Write(1000);
        bw.Write(2000);

        try
        {
            // A 16-byte IV; it is filled from the stream only in AES mode and reused when the
            // final formatter is built.
            var initialIV = new byte[128 / 8];

            // The 30000 ms token covers the handshake write, the flush and the last two reads, and
            // a cancellation from it becomes a TimeoutException below.
            using var cts = new CancellationTokenSource(30000);
            await this.Stream.WriteAsync(ms.GetBuffer().AsMemory(0, (int)ms.Length), cts.Token).ConfigureAwait(false);
            await this.Stream.FlushAsync(cts.Token).ConfigureAwait(false);

            // A single byte chooses the mode; any value other than TLS12, AesCbc256 or Unencrypted
            // ends in UnexpectedData.
            var encryptionMode = (AgentEncryptionMode)this.Stream.ReadByte();
            if (encryptionMode == AgentEncryptionMode.TLS12)
            {
                var sslStream = new SslStream(this.Stream, false);
                try
                {
                    await sslStream.AuthenticateAsClientAsync(endpoint.HostName).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new AgentConnectionException(AgentConnectionError.NegotiationFailed, ex.Message, ex);
                }
                // From here on, all reads and writes go through the TLS stream, including the rest
                // of this handshake.
                this.Stream = sslStream;
            }
            else if (encryptionMode == AgentEncryptionMode.AesCbc256)
            {
                if (endpoint.EncryptionKey == null)
                    throw new AgentConnectionException(AgentConnectionError.EncryptionKeyRequired, "The server requires an encryption key, but a key has not been configured.");

                // The server sends the 16-byte IV right after the mode byte, and a short read is
                // rejected.
                int ivLength = await this.Stream.ReadBlockAsync(initialIV, 0, 128 / 8).ConfigureAwait(false);
                if (ivLength != 128 / 8)
                    throw new AgentConnectionException(AgentConnectionError.UnexpectedData);

                // Replaced below once the protocol version is known.
                this.messageFormatter = new AesMessageFormatter(endpoint.EncryptionKey, initialIV);
            }
            else if (encryptionMode != AgentEncryptionMode.Unencrypted)
            {
                throw new AgentConnectionException(AgentConnectionError.UnexpectedData, "The server requires an encryption mode that is not supported by this client.");
            }

            var data = new byte[4];
            int bytesRead = await this.Stream.ReadBlockAsync(data, 0, data.Length, cts.Token).ConfigureAwait(false);
            if (bytesRead != data.Length)
                throw new AgentConnectionException(AgentConnectionError.UnexpectedData);

            // Its meaning depends on the server version read next: it is the session id for older
            // servers and the protocol version for newer ones.
            int mysteryValue = BitConverter.ToInt32(data, 0);

            var versionData = new byte[16];
            bytesRead = await this.Stream.ReadBlockAsync(versionData, 0, versionData.Length, cts.Token).ConfigureAwait(false);
            if (bytesRead != versionData.Length)
                throw new AgentConnectionException(AgentConnectionError.UnexpectedData);

            // Four consecutive Int32 values form the major, minor, build and revision numbers.
            this.ServerVersion = new Version(BitConverter.ToInt32(versionData, 0), BitConverter.ToInt32(versionData, 4), BitConverter.ToInt32(versionData, 8), BitConverter.ToInt32(versionData, 12));
            if (this.ServerVersion < new Version(43, 0, 0, 0))
            {
                this.SessionId = mysteryValue;
                this.ProtocolVersion = 1000;
            }
            else
            {
                this.ProtocolVersion = mysteryValue;
            }

            // The final formatter depends on both the encryption mode and the protocol version,
            // and AES keeps the IV read earlier.
            if (encryptionMode == AgentEncryptionMode.AesCbc256)
            {
                this.messageFormatter = MessageFormatter.CreateAes(this.ProtocolVersion.GetValueOrDefault(), endpoint.EncryptionKey!, initialIV);
            }
            else
            {
                this.messageFormatter = MessageFormatter.CreateStandard(this.ProtocolVersion.GetValueOrDefault());
            }
        }
        catch (OperationCanceledException ex)
        {
            throw new TimeoutException("Connection timeout trying to complete handshake.", ex);
        }

        // The buffering wraps whatever stream is current, so any TLS stream sits beneath it.
        this.Stream = new DualBufferedStream(this.Stream);

        // Only from this point do SendMessageAsync and ReceiveMessageAsync accept calls.
        this.IsConnected = true;
    }

    /// <summary>
    /// Records the exception before disposing, so later calls rethrow it, then faults every waiting
    /// request with it. Dispose errors are ignored, so the waiting requests are always released.
    /// </summary>
    public void HandleDroppedConnection(Exception exception)
    {
        this.droppedConnectionException = exception;

        try
        {
            this.Dispose();
        }
        catch
        {
        }

        foreach (var entry in this.pendingRequests.Values)
            entry.CompletionSource?.TrySetException(exception);
        this.pendingRequests.Clear();
    }

    /// <summary>
    /// sendLock is disposed only on an explicit dispose, and the base class is called every time,
    /// including repeated calls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                this.sendLock.Dispose();
            }
            this.disposed = true;
        }

        base.Dispose(disposing);

    }

    /// <summary>
    /// Writes one frame under sendLock: an Int32 length of the formatted stream, then its bytes,
    /// then a flush. The container's MessageData is disposed whatever happens, so callers must not
    /// reuse it.
    /// </summary>
    private async Task SendMessageAsync(AgentMessageContainer message, CancellationToken cancellationToken)
    {
        await this.sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            if (this.disposed)
                throw new ObjectDisposedException(nameof(PushServerConnection));
            if (!this.IsConnected)
                throw new InvalidOperationException("The channel is not connected.");

            try
            {
                using var outgoingStream = this.messageFormatter.GetOutgoingMessageStream(message.AgentType, message.MessageTypeCode, message.MessageData);
                
                // The token is checked once, after formatting; the write and the flush themselves
                // cannot be cancelled.
                cancellationToken.ThrowIfCancellationRequested();
                await this.Stream.WriteInt32Async((int)outgoingStream.Length).ConfigureAwait(false);
                await outgoingStream.CopyToAsync(this.Stream).ConfigureAwait(false);
                await this.Stream.FlushAsync().ConfigureAwait(false);
            }
            finally
            {
                message.MessageData.Dispose();
            }
        }
        finally
        {
            this.sendLock.Release();
        }
    }

    /// <summary>
    /// Runs as the cancellation callback: it cancels the waiting task through QueueTrySetCanceled
    /// and drops the entry, so HandleDroppedConnection no longer sees it.
    /// </summary>
    private void CancelPendingRequest(object? state)
    {
        var pending = (PendingRequestMessage)state!;
        pending.CompletionSource.QueueTrySetCanceled();

        this.pendingRequests.TryRemove(pending.Id, out _);
    }

    event EventHandler<AgentDisconnectedEventArgs>? IServerConnection.Disconnected
    {
        // Handlers are forwarded to the base class's Disconnected event.
        add => base.Disconnected += value;
        remove => base.Disconnected -= value;
    }
    bool IServerConnection.IsConnected => this.IsConnected;
}
