using Privobex.Agents.Ssh;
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
    public async Task WrongPasswordIsRefused()
    {
        var ex = await Assert.ThrowsAsync<SshException>(() => SshAgentClient.ConnectAsync(this.Connection(new SshPasswordCredentials(this.sshd.UserName, "not-the-password"))));
        Assert.Equal(-18, ex.SshErrorCode); // LIBSSH2_ERROR_AUTHENTICATION_FAILED
    }

    private SshConnectionInfo Connection(SshCredentials credentials) => new("127.0.0.1", this.sshd.Folder, credentials, port: this.sshd.Port);
}
