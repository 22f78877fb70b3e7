/*
 * Runs the receive side of an agent connection. A loop reads message containers while the
 * connection reports itself connected and routes each one by type code. Code 0 finishes the
 * pending request with the matching Guid, either with its result or with an error. Code 1 passes a
 * chunk of data to the command that is still waiting. End of stream, a receive error or an unknown
 * type code hands the error to the connection's HandleDroppedConnection and ends the loop.
 */
using System.Collections.Concurrent;
using Privobex.Serialization;

namespace Privobex.Agents.Connections;

internal static class CommandResponseProcessor
{
    /// <summary>
    /// Fire-and-forget: the returned task is discarded, so failures surface only through
    /// HandleDroppedConnection.
    /// </summary>
    public static void StartProcessingIncomingMessages<TConnection>(TConnection connection, ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests)
        where TConnection : AgentConnection, IMessageReceiver
    {
        // use Task.Run to force execution on a thread-pool thread
        _ = Task.Run(() => ProcessIncomingMessagesAsync(connection, pendingRequests));
    }

    public static async Task ProcessIncomingMessagesAsync<TConnection>(TConnection connection, ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests)
        where TConnection : AgentConnection, IMessageReceiver
    {
        // use Task.Yield to guarantee it is running on a thread-pool thread
        await Task.Yield();

        while (connection.IsConnected)
        {
            AgentMessageContainer? msg;
            try
            {
                // A null container means the peer closed the stream cleanly.
                msg = await ((IMessageReceiver)connection).ReceiveMessageAsync(default).ConfigureAwait(false);
                if (msg == null)
                {
                    connection.HandleDroppedConnection(new AgentConnectionException(AgentConnectionError.EndOfStream, "The connection was dropped."));
                    break;
                }
            }
            catch (ObjectDisposedException)
            {
                // The connection was already disposed, for example by HandleDroppedConnection, so
                // the loop exits without reporting a second drop.
                break;
            }
            catch (Exception ex)
            {
                connection.HandleDroppedConnection(new AgentConnectionException(AgentConnectionError.EndOfStream, ex.Message, ex));
                break;
            }

            try
            {
                // Errors here include the InvalidMessageType thrown for an unknown code; they end
                // the loop and are reported as they were thrown, not wrapped.
                ProcessReceivedMessage(pendingRequests, msg.MessageTypeCode, msg.MessageData);
            }
            catch (Exception ex)
            {
                connection.HandleDroppedConnection(ex);
                break;
            }
        }
    }
    /// <summary>
    /// The payload starts with a 16-byte request Guid. If no pending request has that Guid, the
    /// message is ignored and the rest of its payload is never read.
    /// </summary>
    public static void ProcessReceivedMessage(ConcurrentDictionary<Guid, PendingRequestMessage> pendingRequests, int messageTypeCode, Stream messageData)
    {
        if (messageTypeCode == 0)
        {
            var guidBytes = new byte[16];
            messageData.Read(guidBytes, 0, 16);
            var guid = new Guid(guidBytes);
            if (pendingRequests.TryGetValue(guid, out var pending))
            {
                try
                {
                    // Status byte: 0 means success and any other value means an error follows as
                    // serialized strings.
                    if (messageData.ReadByte() == 0)
                    {
                        object? response = null;
                        if (pending.RequestCommand is IAgentCommandWithResponse commandWithResponse)
                        {
                            try
                            {
                                // The response is read from the current position onward, just past
                                // the Guid and the status byte.
                                response = commandWithResponse.DeserializeResponse(new OffsetStream(messageData, messageData.Position));
                                pending.CompletionSource.QueueTrySetResult(response);
                            }
                            catch (Exception ex)
                            {
                                // A response that cannot be deserialized fails only this request,
                                // not the connection.
                                pending.CompletionSource.QueueTrySetException(new AgentConnectionException(AgentConnectionError.InvalidMessageData, ex));
                            }
                        }
                        else
                        {
                            pending.CompletionSource?.QueueTrySetResult(null);
                        }
                    }
                    else
                    {
                        var ex = DeserializeException(messageData);
                        if (ex is OperationCanceledException)
                            pending.CompletionSource.QueueTrySetCanceled();
                        else
                            pending.CompletionSource.QueueTrySetException(ex);
                    }
                }
                finally
                {
                    // Runs on every outcome, so a Guid receives at most one code-0 response.
                    pendingRequests.TryRemove(guid, out _);
                }
            }

        }
        else if (messageTypeCode == 1)
        {
            var guidBytes = new byte[16];
            messageData.Read(guidBytes, 0, 16);
            var guid = new Guid(guidBytes);
            if (pendingRequests.TryGetValue(guid, out var pending))
            {
                try
                {
                    // Data messages leave the entry in place so more chunks and a final response
                    // can follow. Errors from ProcessData are swallowed so one bad chunk does not
                    // drop the connection.
                    pending.RequestCommand?.ProcessData(new OffsetStream(messageData, messageData.Position));
                }
                catch
                {
                }
            }
        }
        else
        {
            throw new AgentConnectionException(AgentConnectionError.InvalidMessageType);
        }
    }
    private static Exception DeserializeException(Stream stream)
    {
        // BinaryReader.ReadString reads a length-prefixed UTF-8 string. leaveOpen is true so the
        // message stream is not disposed along with the reader.
        using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
        {
            var ex = new InvalidOperationException(reader.ReadString());
            // The second string is optional and is read only when bytes remain after the first.
            if (stream.Position < stream.Length)
            {
                var extraInfo = reader.ReadString();
                ex.Data["RemoteMessage"] = extraInfo;
            }
            return ex;
        }
    }
}
