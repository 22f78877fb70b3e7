using System.Diagnostics;
using System.Text;
using Xunit;

namespace LilGit.Tests;

public sealed class CloneAndFetchTests : IDisposable
{
    private readonly string root = Directory.CreateTempSubdirectory("lilgit-tests-").FullName;
    private readonly GitHttpBackendServer server;

    public CloneAndFetchTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "served"));
        server = new GitHttpBackendServer(Path.Combine(root, "served"));
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task CloneThenFetch_ReadsCommitTreeAndBlob()
    {
        // A repository made with git: two commits that change one line of a large file (so the
        // served pack holds a delta), an annotated tag, served bare.
        var work = Path.Combine(root, "work");
        var firstBig = string.Join("\n", Enumerable.Range(1, 2000)) + "\n";
        Git(root, "init", "-q", "-b", "main", work);
        File.WriteAllText(Path.Combine(work, "big.txt"), firstBig);
        Directory.CreateDirectory(Path.Combine(work, "sub"));
        File.WriteAllText(Path.Combine(work, "sub", "b.txt"), "b\n");
        Git(work, "add", "-A");
        Git(work, "commit", "-q", "-m", "first");
        var first = Git(work, "rev-parse", "HEAD");
        File.WriteAllText(Path.Combine(work, "big.txt"), firstBig.Replace("\n1000\n", "\nchanged\n"));
        Git(work, "commit", "-q", "-a", "-m", "second");
        Git(work, "tag", "-a", "v1", "-m", "release");
        var second = Git(work, "rev-parse", "HEAD");
        var bare = Path.Combine(root, "served", "repo.git");
        Git(root, "clone", "-q", "--bare", work, bare);

        // Clone, keeping the pack (and building its index) whatever its size.
        var clone = Path.Combine(root, "clone");
        var connection = new GitRemoteConnectionInfo(server.BaseUrl + "repo.git");
        var cloned = await GitRepository.CloneAsync(new GitCloneOptions(connection, clone, MaxLooseItemCount: 0));
        Assert.Single(Directory.GetFiles(Path.Combine(clone, "objects", "pack"), "*.idx"));
        Git(clone, "fsck", "--strict");

        using (var repository = new GitRepository(clone))
        {
            Assert.Equal(second, repository.Heads["main"].ToString());
            var tag = repository.GetObject<GitTag>(repository.Tags["v1"]);
            Assert.Equal(second, tag.TargetId.ToString());

            var commit = repository.GetObject<GitCommit>(repository.Heads["main"]);
            Assert.Equal("second\n", commit.Message);
            Assert.Equal(first, Assert.Single(commit.Parents).ToString());

            var firstCommit = repository.GetObject<GitCommit>(commit.Parents[0]);
            var tree = repository.GetObject<GitTree>(firstCommit.TreeId);
            Assert.Equal(["big.txt", "sub"], tree.Entries.Select(e => e.Name));
            var blob = repository.GetObject<GitBlob>(tree.Entries[0].Target);
            Assert.Equal(firstBig, Encoding.UTF8.GetString(blob.Content.Span));
        }

        // A new commit upstream, then a fetch: the few new objects arrive loose.
        var thirdBig = firstBig.Replace("\n1500\n", "\nfetched\n");
        File.WriteAllText(Path.Combine(work, "big.txt"), thirdBig);
        Git(work, "commit", "-q", "-a", "-m", "third");
        var third = Git(work, "rev-parse", "HEAD");
        Git(work, "push", "-q", bare, "main");

        using (var repository = new GitRepository(clone))
        {
            var fetched = await repository.FetchAsync(new GitFetchOptions(connection));
            Assert.InRange(fetched.ObjectsReceived, 1u, (uint)cloned.ObjectsReceived);
        }

        Git(clone, "fsck", "--strict");
        using (var repository = new GitRepository(clone))
        {
            var commit = repository.GetObject<GitCommit>(repository.Heads["main"]);
            Assert.Equal(third, commit.Id.ToString());
            Assert.Equal(second, commit.Parents[0].ToString());
            var tree = repository.GetObject<GitTree>(commit.TreeId);
            var blob = repository.GetObject<GitBlob>(tree.Entries.Single(e => e.Name == "big.txt").Target);
            Assert.Equal(thirdBig, Encoding.UTF8.GetString(blob.Content.Span));
        }
    }

    [Fact]
    public async Task Clone_UnknownRepository_ThrowsNotFound()
    {
        var options = new GitCloneOptions(new GitRemoteConnectionInfo(server.BaseUrl + "missing.git"), Path.Combine(root, "clone"));

        var error = await Assert.ThrowsAsync<GitRemoteException>(() => GitRepository.CloneAsync(options));

        Assert.Equal(404, error.StatusCode);
    }

    [Fact]
    public async Task Clone_ConnectionLostInThePack_ThrowsThatError()
    {
        var work = Path.Combine(root, "work");
        Git(root, "init", "-q", "-b", "main", work);
        File.WriteAllText(Path.Combine(work, "big.txt"), string.Join("\n", Enumerable.Range(1, 2000)));
        Git(work, "add", "-A");
        Git(work, "commit", "-q", "-m", "first");
        Git(root, "clone", "-q", "--bare", work, Path.Combine(root, "served", "repo.git"));
        var connection = new GitRemoteConnectionInfo(server.BaseUrl + "repo.git", HttpClientFactory: () => new HttpClient(new HalfPackHandler()));

        var error = await Assert.ThrowsAsync<IOException>(() => GitRepository.CloneAsync(new GitCloneOptions(connection, Path.Combine(root, "clone"))));

        Assert.Equal("connection lost", error.Message);
    }

    [Fact]
    public async Task Example_CloneIntoFailedClonesFolder_PrintsErrorExitsOne()
    {
        // A failed clone leaves the folder skeleton; the example's second try into it is refused.
        var clone = Path.Combine(root, "clone");
        await Assert.ThrowsAsync<GitRemoteException>(() => GitRepository.CloneAsync(new GitCloneOptions(new GitRemoteConnectionInfo(server.BaseUrl + "missing.git"), clone)));
        var error = new StringWriter();
        var previous = Console.Error;
        Console.SetError(error);
        try
        {
            var main = System.Reflection.Assembly.Load("LilGitClone").EntryPoint!;
            Assert.Equal(1, main.Invoke(null, [new[] { server.BaseUrl + "repo.git", clone }]));
        }
        finally
        {
            Console.SetError(previous);
        }

        Assert.Contains("directory is not empty", error.ToString());
    }

    /// <summary>Passes on half of the answer to a fetch, then fails as a dropped connection does.</summary>
    private sealed class HalfPackHandler() : DelegatingHandler(new HttpClientHandler())
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (request.Content is not null && (await request.Content.ReadAsStringAsync(cancellationToken)).Contains("done"))
            {
                var body = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                response.Content = new StreamContent(new LostStream(body[..(body.Length / 2)]));
            }

            return response;
        }
    }

    private sealed class LostStream(byte[] data) : MemoryStream(data)
    {
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
            Position < Length ? base.ReadAsync(buffer, cancellationToken) : throw new IOException("connection lost");
    }

    private static string Git(string directory, params string[] args)
    {
        var start = new ProcessStartInfo("git") { WorkingDirectory = directory, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        start.Environment["GIT_AUTHOR_NAME"] = start.Environment["GIT_COMMITTER_NAME"] = "Tester";
        start.Environment["GIT_AUTHOR_EMAIL"] = start.Environment["GIT_COMMITTER_EMAIL"] = "tester@example.invalid";
        start.Environment["GIT_CONFIG_GLOBAL"] = "/dev/null";

        using var git = Process.Start(start)!;
        var error = git.StandardError.ReadToEndAsync();
        var output = git.StandardOutput.ReadToEnd();
        git.WaitForExit();
        Assert.True(git.ExitCode == 0, $"git {string.Join(' ', args)} failed: {error.Result}");
        return output.Trim();
    }
}
