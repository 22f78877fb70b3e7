using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Privobex.Agents.Hosting;
using Privobex.Agents.Ssh;
using Privobex.Agents.Ssh.Libssh2;
using Privobex.Agents.UpgradeManagement;
using Privobex.IO;
using Xunit;

namespace Privobex.Agents.Tests;

public sealed class SshAgentTests : IClassFixture<LocalSshd>
{
    private readonly LocalSshd sshd;

    public SshAgentTests(LocalSshd sshd) => this.sshd = sshd;

    [Fact]
    public async Task FilesAndProcessesWorkOverSsh()
    {
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var fileOps = client.GetFileOps();
        var dir = fileOps.CombinePath(this.sshd.Folder, "work");
        var path = fileOps.CombinePath(dir, "b.txt");

        await fileOps.CreateDirectoryAsync(dir);
        await fileOps.WriteAllTextAsync(path, "over sftp");
        Assert.Equal("over sftp", await fileOps.ReadAllTextAsync(path));

        var file = Assert.IsType<SlimFileInfo>(Assert.Single(await fileOps.GetFileSystemInfosAsync(dir, MaskingContext.Default)));
        Assert.Equal("b.txt", file.Name);
        Assert.Equal(9, file.Size);

        await fileOps.DeleteFileAsync(path);
        Assert.False(await fileOps.FileExistsAsync(path));

        var output = await client.CaptureOutputAsync(
            new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"echo out-line; echo err-line >&2; exit 3\"", WorkingDirectory = dir },
            CancellationToken.None
        );
        Assert.Equal(3, output.ExitCode);
        Assert.Contains(new RemoteProcessOutputLine(false, "out-line"), output.Lines);
        Assert.Contains(new RemoteProcessOutputLine(true, "err-line"), output.Lines);
    }

    [Fact]
    public async Task ArgumentsWithASingleQuoteReachTheProgramOverSsh()
    {
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var output = await client.CaptureOutputAsync(new RemoteProcessStartInfo { FileName = "/bin/echo", Arguments = "\"it's here\"" }, CancellationToken.None);
        Assert.Equal(0, output.ExitCode);
        Assert.Equal([new RemoteProcessOutputLine(false, "it's here")], output.Lines);
    }

    [Fact]
    public async Task CommandExitCodeIsKeptWhenItsOutputClosesFirst()
    {
        // The session's own command runner, which the file and environment calls use: the
        // command closes its output, so end-of-file comes a second before its exit status.
        using var session = await Libssh2Session.ConnectAsync(new SshHostAddress("127.0.0.1", this.sshd.Port), new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey), CancellationToken.None);
        var result = await session.ExecuteCommandAsync("exec >&- 2>&-; sleep 1; exit 3");
        Assert.Equal(3, result.ExitCode);
    }

    [Fact]
    public async Task CreateNewKeepsAnExistingFileAndAppendCreatesAMissingOneOverSftp()
    {
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var fileOps = client.GetFileOps();
        var kept = fileOps.CombinePath(this.sshd.Folder, "kept.txt");
        await fileOps.WriteAllTextAsync(kept, "kept");

        await Assert.ThrowsAsync<SftpException>(() => fileOps.OpenFileAsync(kept, FileMode.CreateNew, FileAccess.Write));
        Assert.Equal("kept", await fileOps.ReadAllTextAsync(kept));

        var path = fileOps.CombinePath(this.sshd.Folder, "appended.txt");
        await fileOps.AppendAllTextAsync(path, "a");
        await fileOps.AppendAllTextAsync(path, "b");
        Assert.Equal("ab", await fileOps.ReadAllTextAsync(path));
    }

    [Fact]
    public async Task DisposingARunningProcessEndsItsReadsFirst()
    {
        // Disposing stops the output reads before it frees their channel, so the process has
        // ended when Dispose returns, and the session goes on running commands.
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var process = client.CreateProcess(new RemoteProcessStartInfo { FileName = "/bin/sleep", Arguments = "2" });
        await process.StartAsync(CancellationToken.None);
        process.Dispose();
        Assert.True(process.WaitAsync(CancellationToken.None).IsCompleted);

        var output = await client.CaptureOutputAsync(new RemoteProcessStartInfo { FileName = "/bin/echo", Arguments = "after" }, CancellationToken.None);
        Assert.Equal([new RemoteProcessOutputLine(false, "after")], output.Lines);
    }

    [Fact]
    public async Task LongStandardInputReachesTheProcessWhole()
    {
        // Each write is longer than one SSH packet.
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        using var process = client.CreateProcess(new RemoteProcessStartInfo { FileName = "/usr/bin/wc", Arguments = "-c", RedirectStandardInput = true });
        var count = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        process.OutputDataReceived += (s, e) => count.TrySetResult(e.Data);
        await process.StartAsync(CancellationToken.None);
        process.StandardInput.Write(new string('a', 50000));
        await process.StandardInput.WriteAsync(new string('b', 50000));
        process.StandardInput.Dispose();
        Assert.Equal("100000", (await count.Task).Trim());
    }

    [Fact]
    public async Task ConnectTimeoutEndsAConnectToAServerThatDoesNotAnswer()
    {
        // The listener takes the connection but never sends the SSH greeting.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var port = ((IPEndPoint)silent.LocalEndpoint).Port;
            var connect = SshAgentClient.ConnectAsync(new SshConnectionInfo("127.0.0.1", this.sshd.Folder, new SshPasswordCredentials(this.sshd.UserName, "x"), TimeSpan.FromSeconds(1), port));
            Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(20))));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => connect);
        }
        finally
        {
            silent.Stop();
        }
    }

    [Fact]
    public async Task CommandEndedBySignalIsNotReportedAsSuccess()
    {
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var output = await client.CaptureOutputAsync(new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"kill -9 $$\"" }, CancellationToken.None);
        Assert.Equal(-1, output.ExitCode);

        // The session's own command runner, which the file and environment calls use.
        using var session = await Libssh2Session.ConnectAsync(new SshHostAddress("127.0.0.1", this.sshd.Port), new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey), CancellationToken.None);
        Assert.Equal(-1, (await session.ExecuteCommandAsync("kill -9 $$")).ExitCode);
    }

    [Fact]
    public async Task LostConnectionIsNotReportedAsSuccess()
    {
        // The command prints the pid of the server's session process, which the test then kills.
        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        using var process = client.CreateProcess(new RemoteProcessStartInfo { FileName = "/bin/sh", Arguments = "-c \"echo $PPID; exec sleep 5\"" });
        var sessionPid = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        process.OutputDataReceived += (s, e) => sessionPid.TrySetResult(e.Data);
        await process.StartAsync(CancellationToken.None);
        System.Diagnostics.Process.GetProcessById(int.Parse(await sessionPid.Task)).Kill();

        await process.WaitAsync(CancellationToken.None);
        Assert.Equal(-1, process.ExitCode);
    }

    [Fact]
    public async Task HostedAgentRunsJobsOverSsh()
    {
        // The agent binaries are uploaded over SFTP, started through the SSH process service, and
        // a job runs in the hosted agent, its output and result coming back through the console messenger.
        var packagePath = this.BuildAgentPackage();
        string digest;
        using (var package = new AgentUpdatePackage(packagePath))
            digest = package.ContentDigest;

        using var client = await SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.ClientKey)));
        var fileOps = client.GetFileOps();
        using var host = new ScriptableRemoteAgentHost(fileOps.CombinePath(this.sshd.Folder, "agent-temp"), AgentProgram.StartScript, digest, fileOps, client);
        await host.EnsureAgentBinariesAsync(() => new AgentUpdatePackage(packagePath), Array.Empty<AgentExtensionInfo>(), name => throw new InvalidOperationException(name));

        var agent = await host.GetHostProcessAsync();
        var job = new ProcessJob { FileName = "/bin/sh", Arguments = "-c \"echo hosted-line; exit 4\"" };
        var output = new List<string>();
        job.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        Assert.Equal(4, await agent.ExecuteJobAsync(job, timeout.Token));
        Assert.Equal(["hosted-line"], output);
    }

    [Fact]
    public async Task WrongPasswordIsRefused()
    {
        var ex = await Assert.ThrowsAsync<SshException>(() => SshAgentClient.ConnectAsync(this.Connection(new SshPasswordCredentials(this.sshd.UserName, "not-the-password"))));
        Assert.Equal(-18, ex.SshErrorCode); // LIBSSH2_ERROR_AUTHENTICATION_FAILED
    }

    [Fact]
    public async Task WrongKeyIsRefused()
    {
        var ex = await Assert.ThrowsAsync<SshException>(() => SshAgentClient.ConnectAsync(this.Connection(new SshPrivateKeyCredentials(this.sshd.UserName, this.sshd.UnauthorizedKey))));
        Assert.Equal(-18, ex.SshErrorCode); // LIBSSH2_ERROR_AUTHENTICATION_FAILED, from the public-key exchange
    }

    /// <summary>A zip of the agent program's files, as a server uploads it.</summary>
    private string BuildAgentPackage()
    {
        var packagePath = Path.Combine(this.sshd.Folder, "agent.zip");
        using var zip = new ZipArchive(File.Create(packagePath), ZipArchiveMode.Create);
        foreach (var file in Directory.GetFiles(AgentProgram.Folder))
        {
            if (!file.EndsWith(".pdb", StringComparison.Ordinal) && !file.EndsWith(".xml", StringComparison.Ordinal))
                zip.CreateEntryFromFile(file, Path.GetFileName(file));
        }
        return packagePath;
    }

    private SshConnectionInfo Connection(SshCredentials credentials) => new("127.0.0.1", this.sshd.Folder, credentials, port: this.sshd.Port);
}
