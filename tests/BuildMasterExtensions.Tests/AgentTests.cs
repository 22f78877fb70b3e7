using Privobex.Agents;
using Privobex.Agents.Tests;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents.Ssh;
using Privobex.Extensibility.Agents;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// An SSH agent as the program finds it among the loaded extensions' agent types connects through the
/// connection factory the built-in extension registers, and works on the server (a private sshd).
/// </summary>
public sealed class AgentTests(ExtensionsFixture extensions, LocalSshd sshd) : IClassFixture<ExtensionsFixture>, IClassFixture<LocalSshd>
{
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
