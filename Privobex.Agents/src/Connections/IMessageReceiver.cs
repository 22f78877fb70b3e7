namespace Privobex.Agents.Connections;

/// <summary>A connection whose incoming replies are read by <see cref="CommandResponseProcessor"/>.</summary>
internal interface IMessageReceiver
{
    /// <summary>Returns null when the other side closed the connection.</summary>
    Task<AgentMessageContainer> ReceiveMessageAsync(CancellationToken cancellationToken);
    /// <summary>Fails every pending request and closes the connection.</summary>
    void HandleDroppedConnection(Exception exception);
}
