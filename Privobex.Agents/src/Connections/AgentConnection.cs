namespace Privobex.Agents.Connections;

/// <summary>
/// Base of a connection to or from an agent over one stream; raises <see cref="Disconnected"/>
/// once when it closes.
/// </summary>
internal abstract class AgentConnection : IDisposable
{
    /// <summary>First 16 bytes a server sends to a push agent.</summary>
    public static readonly Guid ProtocolGuid = new("6a0e5f73-2f6b-4d4c-9b77-3c1d2e6b0a01");
    /// <summary>First 16 bytes a pull agent sends to the server's listener.</summary>
    public static readonly Guid PullProtocolGuid = new("6a0e5f73-2f6b-4d4c-9b77-3c1d2e6b0a02");

    private int disconnected;

    protected AgentConnection(Stream stream)
    {
        this.Stream = stream ?? throw new ArgumentNullException(nameof(stream));
    }

    public event EventHandler<AgentDisconnectedEventArgs> Disconnected;

    public bool IsConnected { get; protected set; }
    protected Stream Stream { get; set; }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>Raises <see cref="Disconnected"/>, at most once per connection.</summary>
    protected void OnDisconnected(bool graceful)
    {
        this.IsConnected = false;
        if (Interlocked.Exchange(ref this.disconnected, 1) == 0)
            this.Disconnected?.Invoke(this, new AgentDisconnectedEventArgs(graceful));
    }
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            var wasConnected = this.IsConnected;
            this.IsConnected = false;
            try
            {
                this.Stream?.Dispose();
            }
            catch
            {
            }

            if (wasConnected)
                this.OnDisconnected(true);
        }
    }
}
