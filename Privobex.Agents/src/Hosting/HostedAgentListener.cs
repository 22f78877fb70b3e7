using System.Net;
using System.Net.Sockets;
using Privobex.Agents.Connections;

namespace Privobex.Agents.Hosting;

/// <summary>
/// The agent program's TCP listener: servers dial it (<see cref="PrivobexAgentClient"/>) and send
/// commands, which run in this process. With an encryption key, messages are AES-encrypted and a
/// server holding another key is dropped at its first message.
/// </summary>
internal sealed class HostedAgentListener(IPAddress address, int port, byte[] encryptionKey) : AgentListener<PushAgentConnection>(address, port)
{
    protected override PushAgentConnection CreateConnection(TcpClient tcpClient) => new(tcpClient.GetStream(), encryptionKey);
    protected override Task OnHandshakeReceivedAsync(PushAgentConnection channel, CancellationToken cancellationToken) => Task.CompletedTask;
    protected override Task ProcessIncomingMessagesAsync(PushAgentConnection channel) => channel.ServeAsync();

    protected override void LogDebug(string message)
    {
    }
    protected override void LogInfo(string message) => Console.WriteLine(message);
    protected override void LogError(string message) => Console.Error.WriteLine(message);
}
