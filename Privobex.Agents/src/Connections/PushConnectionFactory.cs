/*
 * Opens a push connection over TCP to the client's endpoint, completes the handshake, starts
 * reading incoming messages and, for protocol 2000 or later with a known agent type, sends the
 * connection context with the credentials. The connect uses the Begin/End pattern, bridged to a
 * task by a TaskCompletionSource whose state carries the TcpClient to the callback. Any failure
 * along the way disposes the TcpClient and rethrows.
 */
using System.Net.Sockets;
using Privobex.Agents.Commands;

namespace Privobex.Agents.Connections;

internal sealed class PushConnectionFactory : IServerConnectionFactory
{
    public async Task<IServerConnection> OpenConnectionAsync(PrivobexAgentClientBase client, bool isolated, string? userName, System.Security.SecureString? password, CancellationToken cancellationToken = default)
    {
        var tcpClient = new TcpClient();
        try
        {
            // The TcpClient is stored as the task's AsyncState, so HandleEndConnect can reach it
            // from the completion source alone.
            var connectResult = new TaskCompletionSource<PushServerConnection>(tcpClient);
            tcpClient.BeginConnect(client.Endpoint!.HostName, client.Endpoint.Port, this.HandleEndConnect, connectResult);

            var connection = await connectResult.Task.ConfigureAwait(false);
            await connection.SendHandshakeAsync(client.Endpoint).ConfigureAwait(false);
            connection.StartProcessingIncomingMessages();

            // ProtocolVersion is nullable and a null value compares false, so no context is sent
            // then; none is sent for protocol 1000 either.
            if (connection.ProtocolVersion >= 2000 && client.AgentType != AgentType.NotSet)
            {
                await connection.ExecuteCommandAsync(
                    new SetConnectionContextCommand
                    {
                        Product = client.AgentType,
                        InstanceId = client.InstanceId,
                        UserName = userName.NullIf(string.Empty),
                        Password = password,
                        Isolated = isolated
                    },
                    client.AgentType,
                    cancellationToken
                ).ConfigureAwait(false);
            }

            return connection;
        }
        catch
        {
            tcpClient.Dispose();
            throw;
        }
    }
    public void Disconnect(PrivobexAgentClientBase client, IServerConnection channel)
    {
        client.Dispose();
    }

    /// <summary>
    /// Connect callback: wraps the TcpClient's stream in a new PushServerConnection, or disposes
    /// the client and faults the task. Disposal errors are swallowed, so the connect exception is
    /// the one the awaiting caller sees.
    /// </summary>
    private void HandleEndConnect(IAsyncResult result)
    {
        var state = (TaskCompletionSource<PushServerConnection>)result.AsyncState!;
        var tcpClient = (TcpClient)state.Task.AsyncState!;

        try
        {
            tcpClient.EndConnect(result);
            state.TrySetResult(new PushServerConnection(tcpClient.GetStream()));
        }
        catch (Exception ex)
        {
            try
            {
                tcpClient.Dispose();
            }
            catch
            {
            }

            state.TrySetException(ex);
        }
    }
}
