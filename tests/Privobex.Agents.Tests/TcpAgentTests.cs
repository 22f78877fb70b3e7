using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Privobex.IO;
using Xunit;

namespace Privobex.Agents.Tests;

/// <summary>
/// The agent program started as a TCP agent on 127.0.0.1 and a free port, with an AES key, and the
/// server's client of it.
/// </summary>
public sealed class TcpAgentTests : IClassFixture<RunningAgent>
{
    private const string Key = RunningAgent.Key;
    private readonly RunningAgent agent;

    public TcpAgentTests(RunningAgent agent) => this.agent = agent;

    [Fact]
    public async Task FilesAndProcessesWorkThroughTheTcpAgent()
    {
        using var client = new PrivobexAgentClient(AgentType.Standard, new AgentEndpoint("127.0.0.1", this.agent.Port, AgentEndpoint.ParseEncryptionKey(Key)));
        await client.ConnectAsync();

        var fileOps = await client.GetFileOperationsExecuterAsync();
        var path = fileOps.CombinePath(this.agent.Folder, "c.txt");
        await fileOps.WriteAllTextAsync(path, "over tcp");
        Assert.Equal("over tcp", await fileOps.ReadAllTextAsync(path));
        Assert.Equal(8, Assert.IsType<SlimFileInfo>(Assert.Single(await fileOps.GetFileSystemInfosAsync(this.agent.Folder, new MaskingContext(["*.txt"])))).Size);
        await fileOps.DeleteFileAsync(path);
        Assert.False(await fileOps.FileExistsAsync(path));

        var output = await client.CaptureOutputAsync(
            new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"echo out-line; echo err-line >&2; exit 5\"", WorkingDirectory = this.agent.Folder },
            CancellationToken.None
        );
        Assert.Equal(5, output.ExitCode);
        Assert.Contains(new RemoteProcessOutputLine(false, "out-line"), output.Lines);
        Assert.Contains(new RemoteProcessOutputLine(true, "err-line"), output.Lines);
    }

    [Fact]
    public async Task TerminatingEndsTheProcessOnTheAgent()
    {
        using var client = new PrivobexAgentClient(AgentType.Standard, new AgentEndpoint("127.0.0.1", this.agent.Port, AgentEndpoint.ParseEncryptionKey(Key)));
        await client.ConnectAsync();

        // The process reports its id, then becomes a long sleep.
        using var process = client.CreateProcess(new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"echo $$; exec sleep 60\"" });
        var pid = new TaskCompletionSource<string>();
        process.OutputDataReceived += (s, e) => pid.TrySetResult(e.Data);
        process.Start();
        Assert.True(pid.Task.Wait(TimeSpan.FromSeconds(30)));

        process.Terminate();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => process.WaitAsync(CancellationToken.None));

        // Gone, or a zombie its parent has yet to reap.
        var stat = "/proc/" + pid.Task.Result + "/stat";
        bool running()
        {
            try
            {
                return !File.ReadAllText(stat).Split(')').Last().TrimStart().StartsWith("Z", StringComparison.Ordinal);
            }
            catch (IOException)
            {
                return false;
            }
        }
        for (var deadline = DateTime.UtcNow.AddSeconds(20); running() && DateTime.UtcNow < deadline;)
            await Task.Delay(100);
        Assert.False(running());
    }

    [Fact]
    public async Task WrongEncryptionKeyIsRefused()
    {
        using var client = new PrivobexAgentClient(AgentType.Standard, new AgentEndpoint("127.0.0.1", this.agent.Port, AgentEndpoint.ParseEncryptionKey("FFEEDDCCBBAA99887766554433221100")));
        // The agent drops the connection at the first message it can't decrypt; the client reports
        // the drop (as a closed channel when the drop overtakes its own send).
        var ex = await Record.ExceptionAsync(() => client.ConnectAsync());
        Assert.True(ex is AgentConnectionException or ObjectDisposedException, ex?.ToString() ?? "connected");
    }
}
