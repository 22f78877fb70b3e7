using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Privobex.Agents.Connections;
using Privobex.Diagnostics;

namespace Privobex.Agents;

/// <summary>
/// Base class for pull agent servers.
/// </summary>
public abstract class PrivobexPullAgentServer : IDisposable, ILogSink, IServerConnectionFactory
{
    private readonly PrivobexAgentClientListener listener;
    /// <summary>
    /// Maps each connected host to its live connection; guarded by locking on the dictionary
    /// itself.
    /// </summary>
    private readonly Dictionary<PullAgentHostIdentifier, PullServerConnection> openConnections = [];

    private bool disposed;

    protected PrivobexPullAgentServer(IPAddress address, int port)
    {
        this.listener = new PrivobexAgentClientListener(address, port, this);
    }

    /// <summary>
    /// Gets the handshake timeout; or, <see cref="TimeSpan.Zero"/> if there is no timeout.
    /// </summary>
    public virtual TimeSpan HandshakeTimeout => new(0, 0, 30);
    /// <summary>
    /// Gets the maximum number of concurrent handshakes; or zero if there is no limit.
    /// </summary>
    public virtual int MaxConcurrentHandshakes => 5;
    /// <summary>
    /// Gets the timeout when waiting for an agent to connect and handshake.
    /// </summary>
    public virtual TimeSpan WaitForConnectionTimeout => new(0, 1, 0);
    /// <summary>
    /// Gets whether the server has been started.
    /// </summary>
    public bool IsStarted => this.listener.IsStarted;
    /// <summary>
    /// Starts accepting connections.
    /// </summary>
    public void Start() => this.listener.Start();

    /// <summary>
    /// Closes the underlying connection and stops responding to commands.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Gets the specified agent.
    /// </summary>
    /// <param name="agentType">Agent type.</param>
    /// <param name="identifier">Client identifier.</param>
    /// <returns>Initiator-agent instance.</returns>
    public PrivobexAgentClient GetAgent(AgentType agentType, PullAgentHostIdentifier identifier)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        if (agentType == AgentType.MetaAgent)
            throw new ArgumentException($"Use the {nameof(this.GetMetaAgent)} method to connect to the meta agent.");

        // Pull agents have no dialable address, so the endpoint carries a placeholder host and
        // port and only the UniqueKey identifies the agent.
        return new PrivobexAgentClient(
            agentType,
            new AgentEndpoint("<pull>", 65535, null, identifier.UniqueKey),
            this
        );
    }
    /// <summary>
    /// Gets the meta-agent.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    /// <returns>Meta-agent client.</returns>
    public MetaAgentClient GetMetaAgent(PullAgentHostIdentifier identifier)
    {
        ArgumentNullException.ThrowIfNull(identifier);

        AgentEndpoint endpoint = new(
            "<pull>",
            65535,
            null,
            identifier.UniqueKey
        );

        return new MetaAgentClient(endpoint, this);
    }
    /// <summary>
    /// Writes a log message.
    /// </summary>
    /// <param name="message">Message to log.</param>
    public abstract void Log(IMessage message);

    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                this.listener.Dispose();
            }

            this.disposed = true;
        }
    }
    /// <summary>
    /// Gets the certificate used to secure incoming connections.
    /// </summary>
    /// <returns>The server certificate.</returns>
    protected internal abstract X509Certificate GetCertificate();
    /// <summary>
    /// Raised when a connection has been received; but no handshake messages have been processed.
    /// </summary>
    /// <param name="connection">Received connection.</param>
    protected internal virtual void OnConnectionReceived(IPullConnection connection) { }
    /// <summary>
    /// Raised when a client is disconnected from the server.
    /// </summary>
    /// <param name="connection">Connection.</param>
    protected virtual void OnDisconnected(IPullConnection connection) { }
    /// <summary>
    /// Raised when a connection is achieved, so the client can perform any wanted operations, e.g. checking for agent updates.
    /// </summary>
    /// <param name="hostIdentifier">Agent identifier.</param>
    /// <param name="connection">The incoming connection.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The task.</returns>
    protected abstract Task ValidateConnectionAsync(PullAgentHostIdentifier hostIdentifier, IPullConnection connection, CancellationToken cancellationToken);

    internal async Task ConnectionEstablishedAsync(PullAgentHostIdentifier hostIdentifier, PullServerConnection connection, CancellationToken cancellationToken)
    {
        // Validation runs before registration, so a connection whose validation throws is never
        // handed out to clients.
        await this.ValidateConnectionAsync(hostIdentifier, connection, cancellationToken).ConfigureAwait(false);

        lock (this.openConnections)
        {
            // A reconnecting host replaces its previous connection, which is disposed under the
            // lock.
            if (this.openConnections.Remove(hostIdentifier, out var existingConnection))
                existingConnection.Dispose();

            this.openConnections.Add(hostIdentifier, connection);
        }
    }
    internal void HandleDisconnected(PullServerConnection connection)
    {
        try
        {
            // A throwing override must not prevent the connection from being unregistered below.
            this.OnDisconnected(connection);
        }
        catch { }

        lock (this.openConnections)
        {
            PullAgentHostIdentifier? id = null;
            foreach (var kv in this.openConnections)
            {
                // Reference match, so a stale connection that was already replaced does not remove
                // its successor.
                if (kv.Value == connection)
                {
                    id = kv.Key;
                    break;
                }
            }

            if (id != null)
                this.openConnections.Remove(id);
        }
    }

    async Task<IServerConnection> IServerConnectionFactory.OpenConnectionAsync(
        PrivobexAgentClientBase client,
        bool isolated,
        string? userName,
        SecureString? password,
        CancellationToken cancellationToken)
    {
        // The client's endpoint key must match the key the agent sends in its handshake for the
        // lookup to succeed.
        var id = new PullAgentHostIdentifier(client.Endpoint.UniqueKey);
        var connection = await this.WaitForConnectionAsync(id, cancellationToken).ConfigureAwait(false);

        // Each client gets its own virtual session over the shared physical connection.
        var sessionConnection = new VirtualPullServerConnection(connection);
        await sessionConnection.InitializeSessionAsync(client, isolated, userName, password, cancellationToken).ConfigureAwait(false);

        return sessionConnection;
    }

    private async ValueTask<PullServerConnection> WaitForConnectionAsync(PullAgentHostIdentifier id, CancellationToken cancellationToken)
    {
        lock (this.openConnections)
        {
            if (this.openConnections.TryGetValue(id, out var connection))
                return connection;
        }

        var sw = Stopwatch.StartNew();
        // Polls every 250 ms; with the default one-minute timeout that is about 240 checks before
        // a TimeoutException.
        while (sw.Elapsed < this.WaitForConnectionTimeout)
        {
            // Cancellation surfaces here as a TaskCanceledException rather than the timeout.
            await Task.Delay(250, cancellationToken).ConfigureAwait(false);
            lock (this.openConnections)
            {
                if (this.openConnections.TryGetValue(id, out var connection))
                    return connection;
            }
        }

        throw new TimeoutException("Agent did not connect within the configured timeout period.");
    }
}
