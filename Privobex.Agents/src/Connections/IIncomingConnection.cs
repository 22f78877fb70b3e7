namespace Privobex.Agents.Connections;

/// <summary>A connection accepted by an <see cref="AgentListener{TConnection}"/>, which must handshake before use.</summary>
internal interface IIncomingConnection
{
    Task ReceiveHandshakeAsync(CancellationToken cancellationToken);
}
