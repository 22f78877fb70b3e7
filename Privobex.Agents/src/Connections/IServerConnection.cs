namespace Privobex.Agents.Connections;

/// <summary>The channel a client sends commands through, dialled out (push) or a session of an agent's inbound connection (pull).</summary>
internal interface IServerConnection : IDisposable
{
    event EventHandler<AgentDisconnectedEventArgs> Disconnected;

    bool IsConnected { get; }
    Version ServerVersion { get; }
    int? ProtocolVersion { get; }

    Task<object> ExecuteCommandAsync(AgentCommand command, AgentType agentType, CancellationToken cancellationToken);
    Task PostCommandAsync(AgentCommand command, AgentType agentType);
}
