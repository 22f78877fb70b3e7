using Privobex.Agents;
using Privobex.Agents.Tests;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Ssh;
using Privobex.Extensibility.Agents;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// SSH and TCP agents as the program finds them among the loaded extensions' agent types connect through the
/// connection factories the built-in extension registers, and work on the server (a private sshd; the agent
/// program listening on 127.0.0.1).
/// </summary>
public sealed class AgentTests(ExtensionsFixture extensions, LocalSshd sshd, RunningAgent tcpAgent) : IClassFixture<ExtensionsFixture>, IClassFixture<LocalSshd>, IClassFixture<RunningAgent>
{
    [Fact]
    public async Task TcpAgentWritesAndReadsAFileOnItsServer()
    {
        var agentType = Assert.Single(ExtensionsManager.GetComponentsByBaseClass<Agent>(), c => c.ComponentType == typeof(TcpAgent)).ComponentType;
        using var agent = (TcpAgent)Activator.CreateInstance(agentType);
        agent.HostName = "127.0.0.1";
        agent.Port = tcpAgent.Port;
        agent.EncryptionKey = AgentEndpoint.ParseEncryptionKey(RunningAgent.Key);

        var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>();
        var path = fileOps.CombinePath(tcpAgent.Folder, "from-tcp-agent.txt");
        await fileOps.WriteAllTextAsync(path, "written through the TCP agent");

        Assert.Equal("written through the TCP agent", File.ReadAllText(path));
    }

    [Fact]
    public async Task SshAgentWritesAndReadsAFileOnItsServer()
    {
        var agentType = Assert.Single(ExtensionsManager.GetComponentsByBaseClass<Agent>(), c => c.ComponentType == typeof(SshAgent)).ComponentType;
        using var agent = (SshAgent)Activator.CreateInstance(agentType);
        agent.AgentHostName = "127.0.0.1";
        agent.Port = sshd.Port;
        agent.AgentTempPath = sshd.Folder;
        agent.UserName = sshd.UserName;
        agent.PrivateKey = PrivobexLib.UTF8Encoding.GetString(sshd.ClientKey);

        var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>();
        var path = fileOps.CombinePath(sshd.Folder, "from-agent.txt");
        await fileOps.WriteAllTextAsync(path, "written through the SSH agent");

        Assert.Equal("written through the SSH agent", await fileOps.ReadAllTextAsync(path));
        Assert.Equal("written through the SSH agent", File.ReadAllText(path));
    }
}
