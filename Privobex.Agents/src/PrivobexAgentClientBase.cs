using System.Security;
using Privobex.Agents.Commands;
using Privobex.Agents.Connections;

namespace Privobex.Agents;

/// <summary>
/// Base class for privobex agent clients.
/// </summary>
public abstract class PrivobexAgentClientBase : IDisposable
{
    /// <summary>
    /// Supplies the underlying channel; a push factory dials out to the agent, while a pull server
    /// waits for the agent to dial in.
    /// </summary>
    private readonly IServerConnectionFactory connectionFactory;
    /// <summary>
    /// Serializes connection attempts so concurrent ConnectAsync calls open at most one channel.
    /// </summary>
    private readonly SemaphoreSlim connectLock = new(1, 1);
    private IServerConnection? channel;
    private bool disposed;

    private protected PrivobexAgentClientBase(AgentType agentType, AgentEndpoint endpoint, string? instanceId, IServerConnectionFactory connectionFactory)
    {
        this.AgentType = agentType;
        this.InstanceId = instanceId;
        this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        this.connectionFactory = connectionFactory;
    }
    /// <summary>
    /// Gets whether the client is connected.
    /// </summary>
    public bool IsConnected { get; private set; }
    /// <summary>
    /// Gets the agent type.
    /// </summary>
    public AgentType AgentType { get; }
    /// <summary>
    /// Gets the agent endpoint.
    /// </summary>
    public AgentEndpoint Endpoint { get; }
    /// <summary>
    /// Gets the meta-server's version.
    /// </summary>
    public Version? MetaServerVersion => this.channel?.ServerVersion;
    /// <summary>
    /// Gets the meta-server's protocol version.
    /// </summary>
    public int? ProtocolVersion => this.channel?.ProtocolVersion;
    /// <summary>
    /// Gets the agent instance ID.
    /// </summary>
    public string? InstanceId { get; }
    /// <summary>
    /// Opens the agent connection asynchronously.
    /// </summary>
    /// <returns>Task representing the operation.</returns>
    public Task ConnectAsync() => this.ConnectAsync(false, null, null, default);
    /// <summary>
    /// Opens the agent connection asynchronously. 
    /// </summary>
    /// <param name="isolated">True if the agent will run under an isolated account; otherwise false.</param>
    /// <param name="userName">Username; or, null to use the default account.</param>
    /// <param name="password">Password.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task representing the operation.</returns>
    public async Task ConnectAsync(bool isolated, string? userName, SecureString? password, CancellationToken cancellationToken)
    {
        try
        {
            // Waiting happens inside the try so a cancelled wait is not followed by a Release of a
            // lock that was never taken.
            await this.connectLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // A second call after a successful connect returns here without running
                // OnConnectAsync again.
                if (this.IsConnected)
                    return;

                // The ??= keeps an existing channel, so a channel left over from an earlier
                // attempt is reused rather than opened twice.
                this.channel ??= await this.connectionFactory.OpenConnectionAsync(this, isolated, userName, password, cancellationToken).ConfigureAwait(false);
                this.IsConnected = true;
            }
            finally
            {
                this.connectLock.Release();
            }

            // Runs outside the lock so derived setup can issue commands without blocking other
            // callers on connectLock.
            try
            {
                await this.OnConnectAsync().ConfigureAwait(false);
            }
            catch
            {
                this.IsConnected = false;
                throw;
            }
        }
        catch (Exception ex) when (ex.Message?.EndsWith(" agent is not available on this server.") ?? false)
        {
            // A server refusal is recognized only by the message suffix, so a change to that
            // wording on the server makes this fall through as the raw exception.
            throw new AgentUnavailableException(this.AgentType);
        }
    }
    /// <summary>
    /// Closes the underlying connection and disposes the client.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sends a command without waiting for a response; throws until ConnectAsync has completed.
    /// </summary>
    private protected Task PostCommandAsync(AgentCommand command, AgentType agentType)
    {
        if (!this.IsConnected || this.channel is null)
            throw new InvalidOperationException("Agent is not connected.");

        return this.channel.PostCommandAsync(command, agentType);
    }
    private protected Task PostCommandAsync(AgentCommand command)
    {
        return this.PostCommandAsync(command, this.AgentType);
    }
    internal Task<object?> ExecuteCommandAsync(AgentCommand command, CancellationToken cancellationToken = default)
    {
        if (!this.IsConnected || this.channel is null)
            throw new InvalidOperationException("Agent is not connected.");

        return this.channel.ExecuteCommandAsync(command, this.AgentType, cancellationToken);
    }
    internal Task<TResponse> ExecuteCommandAsync<TResponse>(AgentCommand<TResponse> command, CancellationToken cancellationToken = default)
    {
        return this.ExecuteCommandAsync<TResponse>(command, this.AgentType, cancellationToken);
    }
    internal async Task<TResponse> ExecuteCommandAsync<TResponse>(AgentCommand<TResponse> command, AgentType agentType, CancellationToken cancellationToken = default)
    {
        if (!this.IsConnected || this.channel is null)
            throw new InvalidOperationException("Agent is not connected.");

        // The cast throws InvalidCastException if the agent returns a response of another type,
        // and a null response is accepted only for reference or nullable TResponse.
        return (TResponse)await this.channel.ExecuteCommandAsync(command, agentType, cancellationToken).ConfigureAwait(false);
    }
    protected virtual Task OnConnectAsync() => Task.CompletedTask;
    protected virtual void Dispose(bool disposing)
    {
        if (!this.disposed)
        {
            if (disposing)
            {
                try
                {
                    // Errors while closing the channel are swallowed so disposal always reaches
                    // the lock disposal and the disposed flag.
                    this.channel?.Dispose();
                }
                catch
                {
                }

                this.connectLock.Dispose();
            }

            this.disposed = true;
        }
    }
}
