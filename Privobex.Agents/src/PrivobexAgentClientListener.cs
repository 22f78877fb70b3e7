/*
 * Accepts TCP connections from pull agents for a pull agent server, wrapping each in a
 * PullServerConnection secured with the server's certificate. Handshake limits and logging are
 * taken from the server. A completed handshake registers the connection with the server under its
 * unique key, and a disconnect removes it.
 */
using System.Net;
using System.Net.Sockets;
using Privobex.Agents.Connections;
using Privobex.Diagnostics;

namespace Privobex.Agents;

internal sealed class PrivobexAgentClientListener(IPAddress address, int port, PrivobexPullAgentServer server) : AgentListener<PullServerConnection>(address, port), ILogSink
{
    public override TimeSpan HandshakeTimeout => server.HandshakeTimeout;
    public override int MaxConcurrentHandshakes => server.MaxConcurrentHandshakes;

    /// <summary>
    /// Returns at once; the accept loop runs on the thread pool and its task is discarded.
    /// </summary>
    public void Start() => _ = Task.Run(this.WaitForConnectionsAsync);

    public void Log(IMessage message) => server.Log(message);

    protected override PullServerConnection CreateConnection(TcpClient tcpClient)
    {
        var connection = new PullServerConnection(tcpClient.GetStream(), server.GetCertificate)
        {
            TcpEndPoint = tcpClient.Client.RemoteEndPoint
        };
        connection.Disconnected += this.Connection_Disconnected;
        // Errors from the server's hook are ignored, so the connection is still returned.
        try
        {
            server.OnConnectionReceived(connection);
        }
        catch { }
        return connection;
    }

    protected override void LogDebug(string message)
    {
        LogSink.Log(this, MessageLevel.Debug, message);
    }

    protected override void LogError(string message)
    {
        LogSink.Log(this, MessageLevel.Error, message);
    }

    protected override void LogInfo(string message)
    {
        LogSink.Log(this, MessageLevel.Information, message);
    }

    protected override Task OnHandshakeReceivedAsync(PullServerConnection channel, CancellationToken cancellationToken)
    {
        // The server validates the connection, then stores it under this key, disposing any
        // earlier connection with an equal key.
        PullAgentHostIdentifier hostIdentifier = new(channel.UniqueKey);
        return server.ConnectionEstablishedAsync(hostIdentifier, channel, cancellationToken);
    }

    protected override Task ProcessIncomingMessagesAsync(PullServerConnection channel)
    {
        return channel.ProcessIncomingMessagesAsync();
    }

    private void Connection_Disconnected(object? sender, AgentDisconnectedEventArgs e)
    {
        server.HandleDisconnected((PullServerConnection)sender!);
    }
}
