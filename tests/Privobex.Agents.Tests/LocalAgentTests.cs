using Privobex.Agents;
using Privobex.IO;
using Xunit;

namespace Privobex.Agents.Tests;

public sealed class LocalAgentTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "agents-local-" + Guid.NewGuid().ToString("N"));

    public LocalAgentTests() => Directory.CreateDirectory(this.root);
    public void Dispose() => Directory.Delete(this.root, true);

    [Fact]
    public async Task FilesAreWrittenReadListedAndDeleted()
    {
        IFileOperationsExecuter fileOps = new TestLocalFileOps(this.root);
        var path = fileOps.CombinePath(this.root, "a.txt");

        await fileOps.WriteAllTextAsync(path, "hello agent");
        Assert.Equal("hello agent", await fileOps.ReadAllTextAsync(path));

        var listed = await fileOps.GetFileSystemInfosAsync(this.root, MaskingContext.Default);
        var file = Assert.IsType<SlimFileInfo>(Assert.Single(listed));
        Assert.Equal("a.txt", file.Name);
        Assert.Equal(11, file.Size);

        await fileOps.DeleteFileAsync(path);
        Assert.False(await fileOps.FileExistsAsync(path));
    }

    [Fact]
    public async Task ProcessJobReturnsOutputAndExitCode()
    {
        // A process run as a job goes through the job's serialize/execute/respond round trip, and its
        // output lines come back as posted data.
        var job = new ProcessJob { FileName = "/bin/sh", Arguments = "-c \"echo out-line; echo err-line >&2; exit 3\"" };
        var output = new List<string>();
        var errors = new List<string>();
        job.OutputDataReceived += (s, e) => { lock (output) output.Add(e.Data); };
        job.ErrorDataReceived += (s, e) => { lock (errors) errors.Add(e.Data); };

        var exitCode = await new LocalJobExecuter().ExecuteJobAsync(job, CancellationToken.None);

        Assert.Equal(3, exitCode);
        Assert.Equal(["out-line"], output);
        Assert.Equal(["err-line"], errors);
    }

    [Fact]
    public void ProcessJobKeepsStandardInputRedirectedOnTheAgent()
    {
        // The agent runs the copy read back from the job's serialized form.
        using var stream = new MemoryStream();
        new ProcessJob { FileName = "/bin/cat", RedirectStandardInput = true }.Serialize(stream);
        stream.Position = 0;
        var copy = new ProcessJob();
        copy.Deserialize(stream);
        Assert.True(copy.RedirectStandardInput);
    }

    private sealed class TestLocalFileOps(string workingDirectory) : LocalLinuxFileOperationsExecuter
    {
        public override string GetBaseWorkingDirectory() => workingDirectory;
    }
}
