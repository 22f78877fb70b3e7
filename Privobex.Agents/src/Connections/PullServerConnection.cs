/*
 * Serves the server side of a pull-protocol agent connection over an incoming stream. The
 * handshake checks the protocol Guid, agrees on a version, upgrades the stream to TLS and then
 * reads the agent's version and unique key. Commands are serialized into message containers and
 * written one at a time under a lock. ExecuteCommandAsync registers each command by Guid in
 * pendingRequests, and the receive loop in CommandResponseProcessor completes those entries. When
 * the connection drops, HandleDroppedConnection stores the error, disposes the connection and
 * fails every outstanding request, and later commands rethrow that stored error.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Agents.Connections;

internal sealed class PullServerConnection : PullAgentConnection, IIncomingConnection, IMessageReceiver, IPullConnection
{
    /// <summary>
    /// Shared with CommandResponseProcessor, which completes and removes entries as responses
    /// arrive.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests = new();
    private readonly Func<X509Certificate?> getServerCertificate;
    /// <summary>
    /// Lets only one message be written at a time, so bytes from two messages never interleave on
    /// the stream.
    /// </summary>
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private readonly ConcurrentDictionary<string, object?> contextData = new();
    /// <summary>
    /// Once set, ExecuteCommandAsync and PostCommandAsync rethrow it instead of trying to send.
    /// </summary>
    private Exception? droppedConnectionException;
    private bool disposed;

    public PullServerConnection(Stream stream, Func<X509Certificate?> getServerCertificate)
        : base(stream)
    {
        // The delegate is not called here; it is called only in the TLS step of the handshake.
        this.getServerCertificate = getServerCertificate ?? throw new ArgumentNullException(nameof(getServerCertificate));
    }

    public EndPoint? TcpEndPoint { get; set; }
    public byte[]? UniqueKey { get; private set; }
    public Version? ServerVersion { get; private set; }
    public int? ProtocolVersion { get; private set; }

    EndPoint? IPullConnection.EndPoint => this.TcpEndPoint;

    /// <summary>
    /// Handshake order: the 16-byte protocol Guid, the client's minimum and maximum versions as two
    /// 4-byte ints, the server's 4-byte reply, TLS, then a 16-byte version and a length-prefixed
    /// unique key.
    /// </summary>
    public async Task ReceiveHandshakeAsync(CancellationToken cancellationToken)
    {
        var bytes = new byte[16];
        // A count below the requested length means the stream ended partway through the handshake.
        if (await this.Stream.ReadBlockAsync(bytes, 0, bytes.Length, cancellationToken).ConfigureAwait(false) < bytes.Length)
            throw new AgentConnectionException("Invalid handshake received.");
        if (PullProtocolGuid != new Guid(bytes))
            throw new AgentConnectionException("Invalid handshake received.");

        if (await this.Stream.ReadBlockAsync(bytes, 0, 8, cancellationToken).ConfigureAwait(false) < 8)
            throw new AgentConnectionException("Invalid handshake received.");

        var minimumVersion = BitConverter.ToInt32(bytes, 0);
        var maximumVersion = BitConverter.ToInt32(bytes, 4);
        // Version 1000 is the only one offered, so it must fall inside the client's range. For
        // example, 900..1100 is accepted, while 1001..1200 and 500..999 are rejected.
        if (minimumVersion > 1000 || maximumVersion < 1000)
            throw new AgentConnectionException("Invalid handshake received: unsupported protocol version.");

        this.ProtocolVersion = 1000;

        // The reply uses BitConverter's machine byte order and is flushed so the client receives
        // it before the TLS exchange starts.
        await this.Stream.WriteAsync(BitConverter.GetBytes(1000), 0, 4, cancellationToken).ConfigureAwait(false);
        await this.Stream.FlushAsync(cancellationToken).ConfigureAwait(false);

        // leaveInnerStreamOpen is false, so disposing sslStream also disposes the raw stream. On a
        // failed authentication it is disposed and the error rethrown.
        var sslStream = new SslStream(this.Stream, false);
        try
        {
            await sslStream.AuthenticateAsServerAsync(this.getServerCertificate()).ConfigureAwait(false);
            // From here on, reads in this method go through the encrypted stream.
            this.Stream = sslStream;
        }
        catch
        {
            sslStream.Dispose();
            throw;
        }

        if (await this.Stream.ReadBlockAsync(bytes, 0, 16).ConfigureAwait(false) < 16)
            throw new AgentConnectionException("Invalid handshake received.");
        // Four 32-bit ints become major, minor, build and revision; for example 5,2,0,14 gives
        // 5.2.0.14.
        this.ServerVersion = new Version(
            BitConverter.ToInt32(bytes, 0),
            BitConverter.ToInt32(bytes, 4),
            BitConverter.ToInt32(bytes, 8),
            BitConverter.ToInt32(bytes, 12)
        );

        if (await this.Stream.ReadBlockAsync(bytes, 0, 4, cancellationToken).ConfigureAwait(false) < 4)
            throw new AgentConnectionException("Invalid handshake received.");
        var keyLength = BitConverter.ToInt32(bytes, 0);
        // Only lengths from 1 to 4095 are accepted; 0, negative values and 4096 or more are
        // rejected before allocating.
        if (keyLength < 1 || keyLength >= 4096)
            throw new AgentConnectionException("Invalid handshake received: unique key length out of bounds.");
        var key = new byte[keyLength];
        if (await this.Stream.ReadBlockAsync(key, 0, key.Length, cancellationToken).ConfigureAwait(false) < key.Length)
            throw new AgentConnectionException("Invalid handshake received: connection terminated while reading unique key.");
        this.UniqueKey = key;

        // Set only after every handshake step succeeds; the receive loop runs only while this is
        // true.
        this.IsConnected = true;
    }
    public override async Task SendMessageAsync(AgentMessageContainer message, CancellationToken cancellationToken)
    {
        // The wait can be cancelled. The lock is released in finally even if the base send throws.
        await this.sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await base.SendMessageAsync(message, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            this.sendLock.Release();
        }
    }
    /// <summary>
    /// The error is stored first so later commands rethrow it. Errors from Dispose are ignored so
    /// the pending requests are still failed with the same exception, and the dictionary is cleared
    /// before OnDisconnected runs.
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

        foreach (var request in this.pendingRequests.Values)
            request.CompletionSource?.TrySetException(exception);

        this.pendingRequests.Clear();
        this.OnDisconnected(false);
    }
    public Task ProcessIncomingMessagesAsync()
    {
        // Runs the receive loop until the connection ends. The loop yields first, so the caller is
        // not blocked while it runs.
        return CommandResponseProcessor.ProcessIncomingMessagesAsync(this, this.pendingRequests);
    }
    public async Task<object?> ExecuteCommandAsync(AgentCommand command, AgentType agentType, int sessionId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (this.droppedConnectionException != null)
                throw this.droppedConnectionException;

            // An existing command.Id is reused; otherwise a new Guid is assigned to the command so
            // it matches the key used below.
            var guid = command.Id ?? Guid.NewGuid();
            command.Id = guid;
            var pending = new PendingRequestMessage(guid, command);

            var buffer = new TemporaryStream();
            try
            {
                command.SerializeInternal(buffer);
                buffer.Position = 0;
                // The type code comes from the AgentCommandAttribute on the concrete command type.
                var container = new AgentMessageContainer(((AgentCommandAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(AgentCommandAttribute))!).MessageTypeCode, sessionId, buffer)
                {
                    AgentType = agentType
                };

                // Registered before sending so that a response arriving right away finds its
                // entry.
                this.pendingRequests.TryAdd(guid, pending);
                // The registration is disposed once the await ends, so a cancellation after
                // completion has no effect.
                using (var registration = cancellationToken.Register(this.CancelPendingRequest, pending, false))
                {
                    try
                    {
                        await this.SendMessageAsync(container, cancellationToken).ConfigureAwait(false);
                    }
                    catch
                    {
                        // A failed send leaves no entry behind and rethrows the send error.
                        this.pendingRequests.TryRemove(guid, out _);
                        throw;
                    }
                    try
                    {
                        return await pending.CompletionSource.Task.ConfigureAwait(false);
                    }
                    finally
                    {
                        this.pendingRequests.TryRemove(guid, out _);
                    }
                }
            }
            catch
            {
                // On failure the temporary buffer is disposed before the exception propagates.
                buffer.Dispose();
                throw;
            }
        }
        finally
        {
            (command as IDisposable)?.Dispose();
        }
    }
    /// <summary>
    /// Sends without registering a pending entry or waiting for a reply. A serialization error does
    /// not throw; it fails any pending request stored under the command's Id, and the method
    /// returns.
    /// </summary>
    public async Task PostCommandAsync(AgentCommand command, AgentType agentType, int sessionId)
    {
        try
        {
            if (this.droppedConnectionException != null)
                throw this.droppedConnectionException;

            var buffer = new TemporaryStream();
            try
            {
                command.SerializeInternal(buffer);
            }
            catch (Exception ex)
            {
                if (command.Id.HasValue)
                    this.pendingRequests.GetValueOrDefault(command.Id.Value)?.CompletionSource?.TrySetException(ex);

                buffer.Dispose();
                return;
            }
            buffer.Position = 0;
            var container = new AgentMessageContainer(((AgentCommandAttribute)Attribute.GetCustomAttribute(command.GetType(), typeof(AgentCommandAttribute))!).MessageTypeCode, sessionId, buffer)
            {
                AgentType = agentType
            };
            // Uses CancellationToken.None, so once the message is serialized the send cannot be
            // cancelled.
            await this.SendMessageAsync(container, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            (command as IDisposable)?.Dispose();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The send lock is disposed once, but base disposal runs on every call.
        if (!this.disposed)
        {
            this.sendLock.Dispose();
            this.disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Cancellation callback: it cancels the waiting task and removes the entry, so a later
    /// response with this Guid is ignored.
    /// </summary>
    private void CancelPendingRequest(object? state)
    {
        var message = (PendingRequestMessage)state!;
        message.CompletionSource.QueueTrySetCanceled();
        this.pendingRequests.TryRemove(message.Id, out _);
    }

    void IPullConnection.SetValue(string key, object? value) => this.contextData[key] = value;
    bool IPullConnection.TryGetValue(string key, out object? value) => this.contextData.TryGetValue(key, out value);
    Task<AgentMessageContainer?> IMessageReceiver.ReceiveMessageAsync(CancellationToken cancellationToken) => this.ReceiveMessageAsync(cancellationToken);
}
