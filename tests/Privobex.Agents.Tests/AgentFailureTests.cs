using Xunit;

namespace Privobex.Agents.Tests;

/// <summary>Plans run through the agent program from the service.</summary>
public sealed class AgentFailureTests : IClassFixture<RunningAgent>
{
    private readonly RunningAgent agent;

    public AgentFailureTests(RunningAgent agent) => this.agent = agent;

    [Fact]
    public async Task AJobTheAgentCannotReadFailsInsteadOfWaiting()
    {
        // The job's type is in this assembly only, so the agent fails reading the command after
        // its id; its error must come back under that id, or the caller waits forever.
        using var client = new PrivobexAgentClient(AgentType.Standard, new AgentEndpoint("127.0.0.1", this.agent.Port, AgentEndpoint.ParseEncryptionKey(RunningAgent.Key)));
        await client.ConnectAsync();

        var job = client.ExecuteJobAsync(new UnknownToAgentJob(), CancellationToken.None);
        Assert.Same(job, await Task.WhenAny(job, Task.Delay(TimeSpan.FromSeconds(30))));
        await Assert.ThrowsAnyAsync<Exception>(() => job);
    }

    [Fact]
    public void AHostedAgentWhoseInputEndsExits()
    {
        // A hosted agent reads its host's messages from standard input; when that input ends (the
        // host is gone), the agent must exit instead of reading on.
        var startInfo = new System.Diagnostics.ProcessStartInfo("mono", $"\"{AgentProgram.Exe}\" --messenger=CONSOLE --tempPath=\"{this.agent.Folder}\"")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var process = System.Diagnostics.Process.Start(startInfo);
        process.StandardInput.Close();

        var exited = process.WaitForExit(30000);
        if (!exited)
            process.Kill();
        Assert.True(exited, "The hosted agent did not exit.");
        Assert.Equal(0, process.ExitCode);
    }

    private sealed class UnknownToAgentJob : RemoteJob
    {
        public override Task<object> ExecuteAsync(CancellationToken cancellationToken) => Task.FromResult<object>(null);
        public override void Serialize(Stream stream) { }
        public override void Deserialize(Stream stream) { }
        public override void SerializeResponse(Stream stream, object result) { }
        public override object DeserializeResponse(Stream stream) => null;
    }
}
