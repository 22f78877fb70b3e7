namespace Privobex.Agents;

public sealed class AgentDisconnectedEventArgs : EventArgs
{
    public AgentDisconnectedEventArgs(bool graceful)
    {
        this.Graceful = graceful;
    }

    /// <summary>True when the connection was closed on purpose rather than dropped.</summary>
    public bool Graceful { get; }
}
