using System.Runtime.CompilerServices;
using System.Security;
using Privobex.Agents;
using Privobex.Agents.PowerShell;
using Privobex.Agents.Ssh;
using Privobex.BuildMaster.Extensibility.Agents.PowerShell;
using Privobex.BuildMaster.Extensibility.Agents.Ssh;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;

namespace Privobex.BuildMaster.Extensibility.Agents;

/// <summary>
/// Registers with <see cref="AgentConnectionFactory"/> how each remote agent type of this assembly
/// connects. It runs when the extensions manager's load of this built-in extension first runs its
/// code (the module initializer), so every agent created from stored configuration can connect.
/// The listener (pull) agent is not registered: nothing in the product runs a pull agent server.
/// </summary>
internal static class AgentConnections
{
    [ModuleInitializer]
    internal static void Register()
    {
        AgentConnectionFactory.Register<TcpAgent>(ConnectTcpAsync);
        AgentConnectionFactory.Register<SshAgent>(ConnectSshAsync);
        AgentConnectionFactory.Register<PowerShellAgent>(ConnectPowerShellAsync);
    }

    private static async ValueTask<AgentConnection> ConnectTcpAsync(TcpAgent agent, bool connect, CancellationToken cancellationToken)
    {
        var client = new PrivobexAgentClient(AgentType.Standard, agent.GetEndpoint(), agent.InstanceId);
        await client.ConnectAsync(false, null, null, cancellationToken).ConfigureAwait(false);
        return new ClientConnection(agent.HostName + ":" + agent.Port, client, await client.GetFileOperationsExecuterAsync(cancellationToken).ConfigureAwait(false), client);
    }

    /// <summary>An unset temp path is the one the server page offers as its placeholder, "/tmp/buildmaster".</summary>
    private static async ValueTask<AgentConnection> ConnectSshAsync(SshAgent agent, bool connect, CancellationToken cancellationToken)
    {
        var info = new SshConnectionInfo(agent.AgentHostName, AH.CoalesceString(agent.AgentTempPath, "/tmp/buildmaster"), GetSshCredentials(agent), port: agent.Port > 0 ? agent.Port : 22);
        var client = await SshAgentClient.ConnectAsync(info, cancellationToken).ConfigureAwait(false);
        return new ClientConnection(agent.AgentHostName + ":" + info.Port, client, client.GetFileOps(), client);
    }

    /// <summary>The named credentials first, then a private key (text, then file), then the user's password.</summary>
    private static SshCredentials GetSshCredentials(SshAgent agent)
    {
        if (!string.IsNullOrEmpty(agent.CredentialName))
        {
            switch (SecureCredentials.Create(agent.CredentialName, CredentialResolutionContext.None))
            {
                case UsernamePasswordCredentials c:
                    return new SshPasswordCredentials(c.UserName, c.Password);
                case PrivateKeyCredentials c:
                    return new SshPrivateKeyCredentials(c.UserName, PrivobexLib.UTF8Encoding.GetBytes(AH.Unprotect(c.PrivateKey)), c.Passphrase);
                default:
                    throw new InvalidOperationException($"Credentials \"{agent.CredentialName}\" are neither a user name and password nor a private key.");
            }
        }
        if (!string.IsNullOrEmpty(agent.PrivateKey))
            return new SshPrivateKeyCredentials(agent.UserName, PrivobexLib.UTF8Encoding.GetBytes(agent.PrivateKey), agent.PrivateKeyPassPhrase);
        if (!string.IsNullOrEmpty(agent.PrivateKeyFile))
            return new SshPrivateKeyCredentials(agent.UserName, File.ReadAllBytes(agent.PrivateKeyFile), agent.PrivateKeyPassPhrase);
        return new SshPasswordCredentials(agent.UserName, agent.Password ?? new SecureString());
    }

    private static async ValueTask<AgentConnection> ConnectPowerShellAsync(PowerShellAgent agent, bool connect, CancellationToken cancellationToken)
    {
        var credentials = agent.GetCredentials();
        var timeout = TimeSpan.FromMinutes(agent.TimeoutMinutes > 0 ? agent.TimeoutMinutes : 30);
        var info = !string.IsNullOrEmpty(agent.WSManUrl)
            ? PowerShellConnectionInfo.Create(new Uri(agent.WSManUrl), credentials?.UserName, credentials?.Password, agent.TempPath, timeout)
            : PowerShellConnectionInfo.Create(agent.ServerName, credentials?.UserName, credentials?.Password, agent.TempPath, timeout);
        var client = await PowerShellAgentClient.ConnectAsync(info).ConfigureAwait(false);
        return new ClientConnection(info.EndpointUrl, client, client.GetFileOps(), client);
    }

    /// <summary>A connection through an agent client: its file operations, its processes and the client.</summary>
    private sealed class ClientConnection(string endpoint, IDisposable client, IFileOperationsExecuter fileOps, IRemoteProcessExecuter processes) : AgentConnection
    {
        public override string Endpoint => endpoint;

        protected override ValueTask<object?> TryGetServiceInternalAsync(Type serviceType)
        {
            if (serviceType.IsInstanceOfType(fileOps))
                return new ValueTask<object?>(fileOps);
            if (serviceType.IsInstanceOfType(processes))
                return new ValueTask<object?>(processes);
            // the client itself: the server checker reads the agent's version from it
            if (serviceType.IsInstanceOfType(client))
                return new ValueTask<object?>(client);
            return new ValueTask<object?>((object?)null);
        }

        protected internal override Task InitiateRestartAsync(TimeSpan gracePeriod, CancellationToken cancellationToken) => throw new NotSupportedException("This agent cannot be restarted.");
        protected internal override ValueTask<bool> IsFinishedRestartingAsync(CancellationToken cancellationToken) => throw new NotSupportedException("This agent cannot be restarted.");

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                client.Dispose();
        }
    }
}
