using System.Security;

namespace Privobex.Agents.Connections;

/// <summary>Opens the channel of a <see cref="PrivobexAgentClientBase"/>.</summary>
internal interface IServerConnectionFactory
{
    Task<IServerConnection> OpenConnectionAsync(PrivobexAgentClientBase client, bool isolated, string userName, SecureString password, CancellationToken cancellationToken);
}
