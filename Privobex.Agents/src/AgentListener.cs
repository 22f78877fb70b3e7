using System.Net;
using System.Net.Sockets;
using Privobex.Agents.Connections;

namespace Privobex.Agents;

/// <summary>
/// Accepts TCP connections from agents: each one handshakes (within <see cref="HandshakeTimeout"/>,
/// at most <see cref="MaxConcurrentHandshakes"/> at a time), is handed to
/// <see cref="OnHandshakeReceivedAsync"/>, and then has its incoming messages processed until it closes.
/// </summary>
internal abstract class AgentListener<TConnection> : IDisposable
    where TConnection : AgentConnection, IIncomingConnection
{
    private readonly TcpListener listener;
    private SemaphoreSlim handshakeLimit;
    private bool disposed;

    protected AgentListener(IPAddress address, int port)
    {
        this.listener = new TcpListener(address ?? IPAddress.Any, port);
    }

    /// <summary>Zero means no timeout.</summary>
    public virtual TimeSpan HandshakeTimeout => TimeSpan.FromSeconds(30);
    /// <summary>Zero means no limit.</summary>
    public virtual int MaxConcurrentHandshakes => 0;
    public bool IsStarted { get; private set; }
    /// <summary>The port actually listened on (useful when constructed with port 0).</summary>
    public int LocalPort => ((IPEndPoint)this.listener.LocalEndpoint).Port;

    public async Task WaitForConnectionsAsync()
    {
        if (this.MaxConcurrentHandshakes > 0)
            this.handshakeLimit = new SemaphoreSlim(this.MaxConcurrentHandshakes, this.MaxConcurrentHandshakes);

        this.listener.Start();
        this.IsStarted = true;
        this.LogInfo($"Listening for agents on {this.listener.LocalEndpoint}.");
        try
        {
            while (!this.disposed)
            {
                TcpClient client;
                try
                {
                    client = await this.listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (this.disposed || ex is ObjectDisposedException)
                {
                    break;
                }

                _ = Task.Run(() => this.HandleConnectionAsync(client));
            }
        }
        finally
        {
            this.IsStarted = false;
        }
    }
    public void Dispose()
    {
        if (!this.disposed)
        {
            this.disposed = true;
            this.listener.Stop();
            this.Dispose(true);
        }
    }

    protected abstract TConnection CreateConnection(TcpClient tcpClient);
    protected abstract Task OnHandshakeReceivedAsync(TConnection channel, CancellationToken cancellationToken);
    protected abstract Task ProcessIncomingMessagesAsync(TConnection channel);
    protected abstract void LogDebug(string message);
    protected abstract void LogInfo(string message);
    protected abstract void LogError(string message);
    protected virtual void Dispose(bool disposing)
    {
    }

    private async Task HandleConnectionAsync(TcpClient client)
    {
        TConnection connection = null;
        var limit = this.handshakeLimit;
        var limited = false;
        try
        {
            if (limit != null)
            {
                await limit.WaitAsync().ConfigureAwait(false);
                limited = true;
            }

            this.LogDebug($"Connection received from {client.Client.RemoteEndPoint}.");
            connection = this.CreateConnection(client);
            using (var timeout = this.HandshakeTimeout > TimeSpan.Zero ? new CancellationTokenSource(this.HandshakeTimeout) : new CancellationTokenSource())
            {
                await connection.ReceiveHandshakeAsync(timeout.Token).ConfigureAwait(false);
                await this.OnHandshakeReceivedAsync(connection, timeout.Token).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            this.LogError($"Handshake with {client.Client?.RemoteEndPoint} failed: {ex.Message}");
            connection?.Dispose();
            client.Dispose();
            return;
        }
        finally
        {
            if (limited)
                limit.Release();
        }

        try
        {
            await this.ProcessIncomingMessagesAsync(connection).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.LogError($"Connection from {client.Client?.RemoteEndPoint} failed: {ex.Message}");
            connection.Dispose();
        }
    }
}
