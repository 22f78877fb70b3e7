/*
 * Presents one session on a shared PullServerConnection as a connection of its own: every command
 * is sent with this object's sessionId, and the raw connection's Disconnected event is re-raised
 * with this object as sender. InitializeSessionAsync must run before any command that needs a
 * session, because it obtains the session id from the server. Dispose ends that session with a
 * TerminateSessionCommand sent under session 0, raises Disconnected and leaves the raw connection
 * itself open.
 */
using Privobex.Agents.Commands;

namespace Privobex.Agents.Connections;

internal sealed class VirtualPullServerConnection : IServerConnection
{
    private readonly PullServerConnection rawConnection;
    private AgentType agentType;
    /// <summary>
    /// 0 means no session; commands sent before InitializeSessionAsync, or when the agent type is
    /// NotSet, go out with session 0.
    /// </summary>
    private int sessionId;
    private bool disposed;

    public VirtualPullServerConnection(PullServerConnection rawConnection)
    {
        this.rawConnection = rawConnection;
        this.rawConnection.Disconnected += this.RawConnection_Disconnected;
    }

    public event EventHandler<AgentDisconnectedEventArgs>? Disconnected;
    public bool IsConnected => this.rawConnection.IsConnected;
    public Version? ServerVersion => this.rawConnection.ServerVersion;
    public int? ProtocolVersion => this.rawConnection.ProtocolVersion;

    public Task<object?> ExecuteCommandAsync(AgentCommand command, AgentType agentType, CancellationToken cancellationToken = default)
    {
        return this.rawConnection.ExecuteCommandAsync(command, agentType, this.sessionId, cancellationToken);
    }
    public Task PostCommandAsync(AgentCommand command, AgentType agentType)
    {
        return this.rawConnection.PostCommandAsync(command, agentType, this.sessionId);
    }

    public async Task InitializeSessionAsync(PrivobexAgentClientBase client, bool isolated, string? userName, System.Security.SecureString? password, CancellationToken cancellationToken)
    {
        this.agentType = client.AgentType;
        if (client.AgentType != AgentType.NotSet)
        {
            var result = await this.ExecuteCommandAsync(
                new CreateSessionCommand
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

            // A null result becomes 0 and, like a returned 0, is treated as a failed session; a
            // result of another type fails the cast.
            this.sessionId = ((int?)result).GetValueOrDefault();
            if (this.sessionId == 0)
                throw new AgentConnectionException("Unable to establish session.");
        }
    }

    public void Dispose()
    {
        if (!this.disposed)
        {
            // Termination is tried only when a session exists and the raw link is still up.
            // Failures are ignored, so Dispose always goes on to raise Disconnected.
            if (this.sessionId != 0 && this.rawConnection.IsConnected)
            {
                try
                {
                    this.ReleaseSession(this.sessionId);
                }
                catch
                {
                }

                this.sessionId = 0;
            }

            // This class doesn't implement the dispose pattern because it shouldn't be extended.
            // However AgentConnection does, so we need to preserve this behavior by raising the event directly instead of using the OnDisconnected method.
            this.Disconnected?.Invoke(this, new AgentDisconnectedEventArgs(true));
            this.disposed = true;
        }
    }

    private void RawConnection_Disconnected(object? sender, AgentDisconnectedEventArgs e)
    {
        // bubble this event up to any users; they should really just dispose this class, unless they are implementing a connection pool.
        this.Disconnected?.Invoke(this, e);
    }

    /// <summary>
    /// Posts without awaiting the send; the session to end travels inside the command, and the
    /// command itself goes out under session 0.
    /// </summary>
    private void ReleaseSession(int sessionId)
    {
        this.rawConnection.PostCommandAsync(
            new TerminateSessionCommand
            {
                SessionId = sessionId,
            },
            this.agentType,
            0
        );
    }
}
