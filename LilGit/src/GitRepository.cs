using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using LilGit.Buffers;
using LilGit.Lfs;
using LilGit.Net;
using LilGit.Pack;

namespace LilGit;

/// <summary>
/// Abstracts a Git repository.
/// </summary>
public sealed partial class GitRepository : IDisposable
{
    /// <summary>
    /// Loaded lazily on first access. EnsureTag resets the tag cache, and nothing else reloads
    /// either map.
    /// </summary>
    private FrozenDictionary<string, GitSha1ObjectId>? heads, tags;
    internal static ReadOnlySpan<byte> CommitHeader => "commit"u8;
    internal static ReadOnlySpan<byte> TreeHeader => "tree"u8;
    internal static ReadOnlySpan<byte> BlobHeader => "blob"u8;
    internal static ReadOnlySpan<byte> TagHeadder => "tag"u8;

    private bool disposed;
    private ImmutableDictionary<string, PackFileReader> openPackFiles = ImmutableDictionary<string, PackFileReader>.Empty;

    /// <summary>
    /// Instantiates a new <see cref="GitRepository"/> instance for the specified path.
    /// </summary>
    /// <param name="path">The directory containing the Git repository. Typically this is the repostiory root, not the .git directory.</param>
    public GitRepository(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);

        if (!IsRepository(path))
            throw new ArgumentException("Path does not contain a valid Git repository.");

        RepositoryPath = path;
    }

    /// <summary>
    /// An R/O map of head (branch) names to their <see cref="GitSha1ObjectId"/>.
    /// </summary>
    public IReadOnlyDictionary<string, GitSha1ObjectId> Heads => heads ?? (heads = ReadRefs("heads"));

    /// <summary>
    /// An R/O map of tag names to their <see cref="GitSha1ObjectId"/>.
    /// </summary>
    public IReadOnlyDictionary<string, GitSha1ObjectId> Tags => tags ?? (tags = ReadRefs("tags"));

    /// <summary>
    /// The full path to the repository.
    /// </summary>
    public string RepositoryPath { get; }

    /// <summary>
    /// Looks up the URL for a remote in this repository's configuration file.
    /// </summary>
    /// <param name="remote">The remote to look for (typically "origin").</param>
    /// <returns>The URL of the remote, or <see langword="null"/> if the remote was not found.</returns>
    public string? GetRemoteUrl(string remote = "origin")
    {
        var configPath = Path.Combine(RepositoryPath, "config");
        if (!File.Exists(configPath))
            return null;

        var foundRemote = false;
        foreach (var line in File.ReadLines(configPath))
        {
            if (!foundRemote)
            {
                var match = RemoteConfigSectionRegex().Match(line);
                // Remote names are compared ordinally, so the match is case-sensitive.
                if (match.Success && match.Groups[1].ValueSpan.Equals(remote.AsSpan(), StringComparison.Ordinal))
                    foundRemote = true;
            }
            else
            {
                var match = RemoteConfigUrlValueRegex().Match(line);
                if (match.Success)
                    return match.Groups[1].Value;

                // We've hit a new section, so it's time to abort.
                if (line.StartsWith('['))
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Creates a new repository by cloning a remote Git repository.
    /// </summary>
    /// <param name="options">The configuration for the clone.</param>
    /// <param name="cancellationToken">A cancellation token for the operation.</param>
    /// <returns>A <see cref="GitFetchStatistics"/> describing the number of objects downloaded.</returns>
    public static async Task<GitFetchStatistics> CloneAsync(GitCloneOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var sw = Stopwatch.StartNew();

        if (Directory.Exists(options.Path))
        {
            // Cloning requires an empty or nonexistent target directory.
            if (Directory.EnumerateFileSystemEntries(options.Path).Any())
                throw new ArgumentException($"Cannot clone into {options.Path}; directory is not empty.");
        }
        else
        {
            Directory.CreateDirectory(options.Path);
        }

        // Create folders that Git would normally create automatically:
        Directory.CreateDirectory(Path.Combine(options.Path, "hooks"));
        Directory.CreateDirectory(Path.Combine(options.Path, "info"));
        Directory.CreateDirectory(Path.Combine(options.Path, "objects", "info"));
        Directory.CreateDirectory(Path.Combine(options.Path, "objects", "pack"));
        Directory.CreateDirectory(Path.Combine(options.Path, "refs", "heads"));
        Directory.CreateDirectory(Path.Combine(options.Path, "refs", "tags"));

        var client = new GitHttpClient(options.ConnectionInfo);
        var refs = await client.GetRefsAsync(cancellationToken).ConfigureAwait(false);

        if (refs.Refs.Count == 0)
            throw new InvalidDataException("Repository has no refs to fetch.");

        using var config = File.CreateText(Path.Combine(options.Path, "config"));
        config.NewLine = "\n"; // Use Unix line endings to match vanilla Git behavior.
        config.WriteLine("[core]");
        config.WriteLine("\trepositoryformatversion = 0");
        config.WriteLine("\tfilemode = false");
        config.WriteLine("\tbare = true");
        if (OperatingSystem.IsWindows())
            config.WriteLine("\tignorecase = true");

        config.WriteLine("[remote \"origin\"]");
        config.WriteLine($"\t url = {options.ConnectionInfo.Url.AsSpan().TrimEnd('/')}");

        File.WriteAllText(Path.Combine(options.Path, "description"), "Unnamed repository; edit this file 'description' to name the repository.\n");

        var fetchInfo = await FetchInternalAsync(
            client, Path.Combine(options.Path, "objects"),
            refs.Refs.Values, null,
            options, null, cancellationToken).ConfigureAwait(false);

        // HEAD is written only after the fetch has succeeded.
        File.WriteAllText(Path.Combine(options.Path, "HEAD"), $"ref: {refs.Head}\n");

        using var packedRefs = File.CreateText(Path.Combine(options.Path, "packed-refs"));
        packedRefs.NewLine = "\n";
        packedRefs.WriteLine("# pack-refs with: peeled fully-peeled sorted ");

        // Refs are written sorted by name to agree with the "sorted" header. Each peeled id
        // follows its ref on a "^" line.
        foreach (var kvp in refs.Refs.OrderBy(r => r.Key))
        {
            packedRefs.WriteLine($"{kvp.Value} {kvp.Key}");

            if (refs.PeeledRefs.TryGetValue(kvp.Value, out var peeledRef))
                packedRefs.WriteLine($"^{peeledRef}");
        }

        sw.Stop();
        return fetchInfo with { ElapsedTime = sw.Elapsed };
    }

    /// <summary>
    /// Fetches new objects from the configured remote.
    /// </summary>
    /// <param name="options">The options specifying the connection info.</param>
    /// <param name="cancellationToken">A cancellation token for the operation.</param>
    /// <returns>A <see cref="GitFetchStatistics"/> describing the number of objects downloaded.</returns>
    public async Task<GitFetchStatistics> FetchAsync(GitFetchOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var sw = Stopwatch.StartNew();

        var client = new GitHttpClient(options.ConnectionInfo);
        var refs = await client.GetRefsAsync(cancellationToken).ConfigureAwait(false);

        if (refs.Refs.Count == 0)
            throw new InvalidDataException("Repository has no refs to fetch.");

        // We need to only try to fetch new objects.
        var existingIds = Heads.Values.Concat(Tags.Values).ToHashSet();
        var newIds = new HashSet<GitSha1ObjectId>();

        // Remove every ref we already have locally -- we're just fetching updates to the existing repository!
        var info = new GitFetchStatistics(0, 0, TimeSpan.Zero, 0, 0);
        foreach (var refKvp in refs.Refs)
        {
            // If we don't already have this ID, we'll want to ask for it!
            if (!existingIds.Contains(refKvp.Value))
                newIds.Add(refKvp.Value);
        }

        // When every remote ref is already present locally, HEAD and packed-refs are left
        // untouched and zero statistics are returned.
        if (newIds.Count > 0)
        {
            info = await FetchInternalAsync(
                client, Path.Combine(RepositoryPath, "objects"),
                newIds, existingIds,
                options, this, cancellationToken).ConfigureAwait(false);

            // Overwrite the HEAD with the remote's HEAD.
            File.WriteAllText(Path.Combine(RepositoryPath, "HEAD"), $"ref: {refs.Head}\n");

            // Add the new refs into the packed-refs map to reflect the integrated set of active files.
            using var packedRefs = File.CreateText(Path.Combine(RepositoryPath, "packed-refs"));
            packedRefs.NewLine = "\n";
            packedRefs.WriteLine("# pack-refs with: peeled fully-peeled sorted ");

            foreach (var kvp in refs.Refs.OrderBy(r => r.Key))
            {
                packedRefs.WriteLine($"{kvp.Value} {kvp.Key}");

                if (refs.PeeledRefs.TryGetValue(kvp.Value, out var peeledRef))
                    packedRefs.WriteLine($"^{peeledRef}");
            }
        }

        sw.Stop();
        return info with { ElapsedTime = sw.Elapsed };
    }

    /// <summary>
    /// Fetches a batch of git-lfs blobs.
    /// </summary>
    /// <param name="options">The options specifying the connection info.</param>
    /// <param name="cancellationToken">A cancellation token for the operation.</param>
    /// <returns>A struct that provides access to the LFS objects requested, if they are available.</returns>
    public async Task<GitLfsDownloadBatch> RequestLfsBlobsAsync(
        GitBatchLfsBlobOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        var blobs = new Dictionary<string, GitLfsBlobDownload>();
        var lfsObjectDir = Path.Combine(RepositoryPath, "lfs", "objects");

        // We may already have some or all of these items locally.
        if (Directory.Exists(lfsObjectDir))
        {
            foreach (var obj in options.Objects)
            {
                // LFS objects are stored by oid prefix: an oid "abcd..." lives at
                // lfs/objects/ab/cd/abcd....
                var localFile = new FileInfo(Path.Combine(
                    lfsObjectDir,
                    obj.Oid.Substring(0, 2),
                    obj.Oid.Substring(2, 2),
                    obj.Oid));
                // A local file whose length differs from the expected size is treated as absent
                // and downloaded again.
                if (localFile.Exists && localFile.Length == obj.Size)
                {
                    blobs[obj.Oid] = new GitLfsBlobDownload.LocalBlob(this, localFile, obj);
                }
            }
        }

        // Objects that were requested but not found locally.
        var remainingObjects = options.Objects.ExceptBy(blobs.Keys, o => o.Oid).ToList();
        if (remainingObjects.Count > 0)
        {
            // Now try batch-downloading the remainder from the server.
            var client = new GitHttpClient(options.ConnectionInfo);
            var response = await client.RequestLfsBatchDownloadAsync(remainingObjects, cancellationToken);

            // One client from the factory, or a new one, serves all downloads in this batch.
            var lfsClient = options.ConnectionInfo.HttpClientFactory?.Invoke() ?? new();
            foreach (var obj in response.Objects)
            {
                try
                {
                    if (obj.Error is not null)
                    {
                        throw new GitRemoteException(obj.Error.Code, obj.Error.Message);
                    }

                    if (obj.Actions.Download is not null)
                    {
                        var downloadUrl = obj.Actions.Download.Href;
                        var httpRequest = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
                        if (obj.Actions.Download.Header is not null)
                        {
                            foreach (var kvp in obj.Actions.Download.Header)
                            {
                                httpRequest.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
                            }
                        }

                        // Only the headers are awaited. The body is handed to DownloadingBlob
                        // unread, together with the response.
                        var httpResponse = await lfsClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                        httpResponse.EnsureSuccessStatusCode();

                        blobs[obj.Oid] = new GitLfsBlobDownload.DownloadingBlob(
                            this,
                            new GitLfsObject(obj.Oid, obj.Size),
                            httpResponse);

                        continue;
                    }

                    // No error, no download?!
                    throw new InvalidDataException("Response is missing a download object.");
                }
                catch (Exception ex)
                {
                    // Any failure for one object is recorded as a FailedBlob, and the remaining
                    // objects are still processed.
                    blobs[obj.Oid] = new GitLfsBlobDownload.FailedBlob(this, new GitLfsObject(obj.Oid, obj.Size), ex);
                }
            }
        }

        return new(blobs);
    }

    /// <summary>
    /// Ensures that the remote has the specified tag.
    /// </summary>
    /// <param name="connectionInfo">The authentication info for the remote.</param>
    /// <param name="tag">The tag under refs/tags to ensure.</param>
    /// <param name="force">Force-push the tag even if there is a mismatch.</param>
    /// <param name="cancellationToken">A token to abort the operation.</param>
    public async Task EnsureRemoteTagAsync(
        GitRemoteConnectionInfo connectionInfo,
        string tag,
        bool force = false,
        CancellationToken cancellationToken = default)
    {
        var targetId = Tags[tag];
        var client = new GitHttpClient(connectionInfo);
        var refs = await client.GetRefsAsync(cancellationToken);

        // The remote ref may name the annotated tag object itself or the commit it peels to. A
        // match on either means the remote is already up to date.
        if (refs.Refs.TryGetValue($"refs/tags/{tag}", out var id))
        {
            // Nothing to do.
            if (id == targetId || refs.PeeledRefs.GetValueOrDefault(id) == targetId)
                return;

            if (!force)
                throw new InvalidOperationException("Tag already exists at remote but points to a different commit and force was not specified.");
        }

        using var tempStream = new MemoryStream();
        var writer = new PackFileWriter(tempStream);
        // Only an annotated tag object goes into the pushed pack. A commit target adds nothing,
        // and any other type is rejected. If the object cannot be read, an empty pack is pushed.
        if (TryReadEntry<TemporaryPreallocatedBuffer>(targetId, out var entry))
        {
            using (entry.buffer)
            {
                if (entry.type == GitPackedObjectType.Tag)
                {
                    writer.WriteObject(entry.type, entry.buffer.Data.Span);
                }
                else if (entry.type != GitPackedObjectType.Commit)
                {
                    throw new InvalidOperationException("Invalid object type; expected commit or tag.");
                }
            }
        }

        writer.Complete();

        // Rewinds the in-memory pack so the push sends it from the start.
        tempStream.Position = 0;
        await client.PushAsync($"refs/tags/{tag}", targetId, tempStream, Console.WriteLine, cancellationToken);
    }

    /// <summary>
    /// Creates a (potentially-annotated) tag that points to another object in the database.
    /// </summary>
    /// <param name="tag">The name of the tag to create.</param>
    /// <param name="targetId">The target ID to hold.</param>
    /// <param name="tagger">The tag's author.</param>
    /// <param name="message">The annotation for the tag, or <see langword="null"/> to create a lightweight tag.</param>
    public void EnsureTag(string tag, in GitSha1ObjectId targetId, GitUserAction? tagger = null, string? message = null)
    {
        if (Tags.TryGetValue(tag, out var existingId))
        {
            // If it's the same, let's just no-op.
            // If it points somewhere else, we have an issue:
            if (existingId != targetId && Peel(existingId).Id != targetId)
                throw new NotSupportedException("Retagging is not currently supported.");

            return;
        }

        // Sanity check.
        if (!TryGetObject(targetId, out var target))
            throw new ArgumentException($"Target object {targetId} not found.");

        GitSha1ObjectId? tagId = null;
        var utf8 = new UTF8Encoding(false);

        if (tagger is not null)
        {
            // This is an annotated tag. Write an object with its info.
            var contents = utf8.GetBytes($"object {targetId}\ntype {target.Type.ToString().ToLowerInvariant()}\ntag {tag}\ntagger {tagger}\n\n{message}");

            var preimage = new MemoryStream();
            // The id is the SHA-1 of "tag <length>\0" followed by the body. Those same bytes are
            // then stored zlib-compressed as the loose object.
            preimage.Write(utf8.GetBytes($"tag {contents.Length}\0"));
            preimage.Write(contents);
            preimage.Position = 0;
            var id = new GitSha1ObjectId(SHA1.HashData(preimage));

            var dir = Path.Combine(RepositoryPath, "objects", id.ToString("2"));
            Directory.CreateDirectory(dir);

            // The file name drops the first two hex characters, which already form the directory
            // name.
            using var tagFile = File.Create(Path.Combine(dir, id.ToString().Substring(2)));
            using var tagCompressed = new ZLibStream(tagFile, CompressionLevel.Optimal);
            preimage.Position = 0;
            preimage.CopyTo(tagCompressed);
            tagId = id;
        }
        else
        {
            if (target is not GitCommit)
                throw new ArgumentException($"Lightweight tag must refer to a commit.");
        }

        var newTagFile = Path.Combine(RepositoryPath, "refs", "tags", tag);
        Directory.CreateDirectory(Path.GetDirectoryName(newTagFile)!);
        // The ref file holds the tag object id for an annotated tag, or the target id for a
        // lightweight one.
        File.WriteAllText(newTagFile, (tagId ?? targetId).ToString(), utf8);

        // Clear the cached refs.
        tags = null;
    }

    /// <summary>
    /// Verifies the integrity of the packfiles encompassing this repository.
    /// </summary>
    /// <param name="failure">A callback that receives the failure reason, and should return <see langword="false"/> to abort processing.</param>
    /// <param name="progress">An optional callback to report the progress of the operation.</param>
    /// <param name="packfileCompleted">An optional callback invoked when each packfile is completed.</param>
    /// <param name="cancellationToken">A cancellation token which, if cancelled, will abort the operation.</param>
    public void VerifyPackfiles(
        Func<PackVerificationFailure, bool> failure,
        PackfileVerificationProgress? progress = null,
        Action<string, int>? packfileCompleted = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(failure);

        // Opens any pack on disk that is not yet open, so verification covers every packfile and
        // not only those used so far.
        var inMemory = openPackFiles;
        foreach (var filePath in Directory.EnumerateFiles(Path.Combine(RepositoryPath, "objects", "pack"), "*.pack"))
        {
            if (!inMemory.ContainsKey(filePath))
                ImmutableInterlocked.GetOrAdd(ref openPackFiles, filePath, f => PackFileReader.Open(f, this));
        }

        // Re-read after opening so the loop sees the readers just added.
        inMemory = openPackFiles;
        foreach (var (name, packFile) in inMemory)
        {
            int total = packFile.ObjectCount, current = 0;

            if (cancellationToken.IsCancellationRequested)
                return;

            var loopResult = Parallel.ForEach(packFile.GetAllObjectIds(), (id, loopState) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    loopState.Stop();
                    return;
                }

                try
                {
                    if (!packFile.TryReadObject<TemporaryPreallocatedBuffer>(in id, out var entry))
                    {
                        using (entry.buffer)
                        {
                            // Declining to continue stops the loop, and this object is not counted
                            // in progress.
                            if (!failure(new PackVerificationFailure(name, in id, "Object not found.")))
                            {
                                loopState.Stop();
                                return;
                            }
                        }
                    }
                    else
                    {
                        using (entry.buffer)
                        {
                            var calculatedId = GitSha1ObjectId.HashObject(entry.type, entry.buffer.Data);
                            if (id != calculatedId)
                            {
                                if (!failure(new PackVerificationFailure(name, in id, $"Content hash does not match. Actual: {calculatedId}")))
                                {
                                    loopState.Stop();
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The whole loop stops when the callback declines to continue.
                    if (!failure(new PackVerificationFailure(name, in id, $"Unhandled exception: {ex}")))
                        loopState.Stop();
                }

                // Iterations run in parallel, so the shared counter is incremented atomically.
                var count = Interlocked.Increment(ref current);
                progress?.Invoke(name, count, total);
            });

            if (!loopResult.IsCompleted)
                return;

            packfileCompleted?.Invoke(name, total);
        }
    }

    /// <summary>
    /// Iteratively peels a tag to find its ultimate target, which may not be another tag.
    /// </summary>
    /// <param name="tag">The tag to peel.</param>
    /// <returns>The resulting object.</returns>
    public GitObject Peel(GitTag tag)
    {
        ArgumentNullException.ThrowIfNull(tag);

        GitObject? result;
        // Follows tag targets until a non-tag object is reached. A missing target leaves result
        // null and leads to the throw below.
        while (true)
        {
            var tagId = tag.TargetId;
            if (!TryGetObject(in tagId, out result) || result is not GitTag newTag)
                break;

            tag = newTag;
        }

        if (result is null)
            throw new InvalidOperationException("Could not peel tag.");

        return result;
    }

    /// <summary>
    /// Iteratively peels a tag to find its ultimate target, which may not be another tag.
    /// </summary>
    /// <param name="tagId">The ID of the tag to peel.</param>
    /// <returns>The resulting object.</returns>
    public GitObject Peel(in GitSha1ObjectId tagId)
    {
        var tag = GetObject(in tagId);
        // A non-tag object is returned unchanged.
        return tag is GitTag gitTag ? Peel(gitTag) : tag;
    }

    // ==================
    //   Static helpers
    // ==================
    #region Static Helpers

    /// <summary>
    /// Determines whether the specified directory contains a valid repository.
    /// </summary>
    /// <param name="path">The full path to the repository's root directory.</param>
    /// <returns><see langword="true"/> if the structure at the specified path is a valid repository; otherwise <see langword="false"/>.</returns>
    public static bool IsRepository(string path)
    {
        // If it has a HEAD, an objects directory, and a refs directory, we'll say it's good, though it may still not be valid.
        return Directory.Exists(Path.Combine(path, "objects")) &&
            Directory.Exists(Path.Combine(path, "refs")) &&
            File.Exists(Path.Combine(path, "HEAD"));
    }

    public static bool HasRemoteRefs(string path)
    {
        var remoteHeadsPath = Path.Combine(path, "refs", "remotes");
        if (Directory.Exists(remoteHeadsPath))
        {
            // A depth of 2 reaches files such as refs/remotes/origin/main as well as nested branch
            // names under a remote.
            return Directory.EnumerateFiles(remoteHeadsPath, "*",
                new EnumerationOptions { RecurseSubdirectories = true, MaxRecursionDepth = 2 }).Any();
        }

        return false;
    }
    #endregion

    #region Object Reading

    /// <summary>
    /// Attempts to read the Git object with the specified <paramref name="id"/> from the repository.
    /// </summary>
    /// <param name="id">The SHA1 ID of the object to retrieve.</param>
    /// <param name="obj">The object, if it was found; otherwise <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the object was found and was loaded; otherwise <see langword="false"/>.</returns>
    public bool TryGetObject(in GitSha1ObjectId id, [MaybeNullWhen(false)] out GitObject obj)
    {
        if (!TryReadEntry<PreallocatedBuffer>(in id, out var entry))
        {
            obj = null;
            return false;
        }

        (GitPackedObjectType type, var buffer) = entry;
        // Blobs keep the raw buffer; the other types are parsed from it.
        if (type == GitPackedObjectType.Blob)
            obj = new GitBlob(in id, buffer.Data);
        else
            obj = type switch
            {
                GitPackedObjectType.Commit => ParseObject<GitCommit>(in id, buffer.Data.Span),
                GitPackedObjectType.Tree => ParseObject<GitTree>(in id, buffer.Data.Span),
                GitPackedObjectType.Tag => ParseObject<GitTag>(in id, buffer.Data.Span),
                _ => throw new InvalidOperationException(),
            };
        return true;
    }

    /// <summary>
    /// Attempts to read the Git object with the specified <paramref name="id"/> from the repository.
    /// </summary>
    /// <typeparam name="TObject">The type of object to return (must derive from <see cref="GitObject"/>).</typeparam>
    /// <param name="id">The SHA1 ID of the object to retrieve.</param>
    /// <param name="obj">The object, if it was found; otherwise <see langword="null"/>.</param>
    /// <returns><see langword="true"/> if the object was found and was loaded; otherwise <see langword="false"/>.</returns>
    public bool TryGetObject<TObject>(in GitSha1ObjectId id, [MaybeNullWhen(false)] out TObject obj)
        where TObject : GitObject
    {
        obj = default;
        if (!TryGetObject(in id, out var genericObj))
            return false;

        // An object of another type yields false rather than an exception.
        obj = genericObj as TObject;
        return obj is not null;
    }

    /// <summary>
    /// Reads the Git object with the specified <paramref name="id"/> from the repository, figuring out the type of the object.
    /// </summary>
    /// <param name="id">The SHA1 ID of the object to retrieve.</param>
    /// <returns>The object.</returns>
    /// <exception cref="ArgumentException">The object identified by the specified <paramref name="id"/> was not present in the repository.</exception>
    public GitObject GetObject(in GitSha1ObjectId id) => TryGetObject(in id, out var obj) ? obj : ThrowObjectNotFound(in id);
    public TObject GetObject<TObject>(in GitSha1ObjectId id) where TObject : GitObject => TryGetObject<TObject>(in id, out var obj) ? obj : ThrowObjectNotFound<TObject>(in id);

    /// <summary>
    /// Gets the full recursive history for the specified commit by iteratively GitCommit.Parents[0] objects.
    /// </summary>
    /// <param name="commit">The commit to start at.</param>
    /// <returns>The iterator-based history</returns>
    public IEnumerable<GitCommit> GetCommitHistory(GitCommit commit)
    {
        ArgumentNullException.ThrowIfNull(commit);

        // Only first parents are followed, and the starting commit itself is not yielded. A
        // missing parent ends the history quietly.
        while (commit.Parents.Length > 0)
        {
            var nextId = commit.Parents[0];
            if (!TryGetObject<GitCommit>(nextId, out var next))
                break;

            yield return next;
            commit = next;
        }
    }

    #endregion

    /// <summary>
    /// Disposes the repository, closing open file handles.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing after the first.
        if (!disposed)
        {
            foreach (var packReader in openPackFiles.Values)
            {
                packReader.Dispose();
            }

            disposed = true;
        }
    }

    /// <summary>
    /// Loose objects are checked before packed ones.
    /// </summary>
    internal bool TryReadEntry<TBuffer>(in GitSha1ObjectId id, out (GitPackedObjectType type, TBuffer buffer) entry) where TBuffer : struct, IPreallocatedBuffer<TBuffer> =>
        TryReadLooseEntry(in id, out entry) || TryReadPackedEntry(in id, out entry);

    #region HTTP client helpers

    private static async Task<GitFetchStatistics> FetchInternalAsync(
        GitHttpClient client,
        string objectDir,
        IEnumerable<GitSha1ObjectId> want, IEnumerable<GitSha1ObjectId>? have,
        IFetchOrCloneOptions options,
        GitRepository? repository,
        CancellationToken cancellationToken)
    {
        var packDir = Path.Combine(objectDir, "pack");
        var tempPackFileName = Path.Combine(packDir, Path.GetRandomFileName() + ".pack.partial");
        uint cacheHits = 0, objectLookups = 0;
        string? packFileName = null;

        long packFileSize;
        uint objectCount;

        using (var packfileStream = await client.FetchAsync(
            want.Distinct(), have?.Distinct(), options.ReportServerMessage, tempPackFileName, cancellationToken).ConfigureAwait(false))
        {
            var packReader = new SequentialPackReader(new SequentialPackReaderStream(packfileStream), true, repository);

            // Small fetches are unpacked into loose objects; larger ones keep the packfile and get
            // an index. A count equal to MaxLooseItemCount is still written loose.
            if (packReader.Count > options.MaxLooseItemCount)
            {
                GitSha1ObjectId packFileHash;
                var tempIndexName = Path.Combine(packDir, Path.GetRandomFileName() + ".idx.partial");
                using (var indexFileStream = File.Open(tempIndexName, new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.ReadWrite }))
                {
                    // During a clone the repository argument is null; the null-forgiving operator
                    // only silences the compiler, so BuildIndex receives null in that case.
                    packFileHash = PackIndexWriter.BuildIndex(packReader, indexFileStream, options.ReportIndexProgress, repository!, out cacheHits, out objectLookups);
                }

                // Read the hash from the end of the packfile
                GitSha1ObjectId originalPackHash = default;
                // BuildIndex has already read every object, so the stream now sits at the packfile
                // trailer. Reading it straight into the id struct gives the checksum the server
                // sent, which must match the hash computed while indexing.
                packfileStream.ReadExactly(MemoryMarshal.AsBytes(new Span<GitSha1ObjectId>(ref originalPackHash)));
                if (packFileHash != originalPackHash)
                    throw new InvalidDataException($"Packfile checksum validation failed (calculated: {packFileHash}; expected: {originalPackHash}).");

                // The index name is derived from the pack checksum, so fetching an identical pack
                // again overwrites the same file instead of failing.
                File.Move(tempIndexName, Path.Combine(packDir, $"pack-{packFileHash}.idx"), true);
                packFileName = $"pack-{packFileHash}.pack";
            }
            else
            {
                var i = 1;
                foreach (var obj in packReader)
                {
                    options.ReportIndexProgress?.Invoke(i++, packReader.Count, packReader.PackStream.Length);
                    var id = obj.Hash;
                    var path = Path.Combine(objectDir, id.FirstByte.ToString("x2"));
                    Directory.CreateDirectory(path);

                    // Loose objects live under a directory named by the first byte in hex, with
                    // the other 38 hex characters as the file name; an id starting "ab12" goes to
                    // ab/12....
                    using var objFile = new ZLibStream(File.Create(Path.Combine(path, id.ToString().Substring(2))), CompressionLevel.Optimal);
                    // The header is written before the content so the compressed file holds the
                    // same "type size\0" preimage the object id is hashed from.
                    obj.WriteEntryHeader(objFile);
                    objFile.Write(obj.Data.Span);
                }
            }

            packFileSize = packfileStream.Length;
            // The count is read here while the reader is still inside the using block.
            objectCount = (uint)packReader.Count;
        }

        // The pack is moved only after the using block has closed its stream. When objects were
        // written loose, the temporary pack is no longer needed and is deleted.
        if (packFileName is not null)
            File.Move(tempPackFileName, Path.Combine(packDir, packFileName), true);
        else
            File.Delete(tempPackFileName);

        return new(packFileSize, objectCount, TimeSpan.Zero, cacheHits, objectLookups);
    }
    #endregion

    private FrozenDictionary<string, GitSha1ObjectId> ReadRefs(string type)
    {
        // Refs can be packed (in the packed-refs file) or loose (as individual files.)
        var refs = ReadPackedRefs(type == "heads" ? "refs/heads/" : "refs/tags/");
        var refPath = Path.Combine(RepositoryPath, "refs", type);
        if (Directory.Exists(refPath))
        {
            // Loose refs tend to be individual files.
            foreach (var refFile in Directory.EnumerateFiles(refPath, "*", SearchOption.AllDirectories))
            {
                // Turns the file path into a ref name relative to refs/<type>, with forward
                // slashes: refs/heads/feature/x becomes "feature/x".
                var path = refFile.Substring(refPath.Length).Replace('\\', '/').Trim('/');
                // A loose ref overrides a packed ref of the same name. Files whose first line is
                // not an object id, such as symbolic refs, are skipped.
                if (GitSha1ObjectId.TryParse(File.ReadLines(refFile).FirstOrDefault(), out var id))
                    refs[path] = id;
            }
        }

        return refs.ToFrozenDictionary();
    }

    #region Packed Objects

    private bool TryReadPackedEntry<TBuffer>(in GitSha1ObjectId id, out (GitPackedObjectType Type, TBuffer Buffer) entry) where TBuffer : struct, IPreallocatedBuffer<TBuffer>
    {
        // Works on a snapshot of the immutable map. New packs are opened lazily through GetOrAdd,
        // so concurrent callers end up sharing one reader per file.
        var inMemory = openPackFiles;
        foreach (var packFile in inMemory.Values)
        {
            if (packFile.TryReadObject(in id, out entry))
                return true;
        }

        foreach (var filePath in Directory.EnumerateFiles(Path.Combine(RepositoryPath, "objects", "pack"), "*.pack"))
        {
            // Packs already searched through the snapshot are skipped here, so only newly seen
            // files are opened and searched.
            if (!inMemory.ContainsKey(filePath) &&
                ImmutableInterlocked.GetOrAdd(ref openPackFiles, filePath, f => PackFileReader.Open(f, this)).TryReadObject(in id, out entry))
            {
                return true;
            }
        }

        entry = default;
        return false;
    }
    #endregion

    private Dictionary<string, GitSha1ObjectId> ReadPackedRefs(string prefix)
    {
        var path = Path.Combine(RepositoryPath, "packed-refs");
        var refs = new Dictionary<string, GitSha1ObjectId>();
        if (File.Exists(path))
        {
            foreach (var line in File.ReadLines(path))
            {
                var lineSpan = line.AsSpan().Trim();
                if (lineSpan.IsEmpty || lineSpan[0] == '#')
                    continue;

                var space = lineSpan.IndexOf(' ');
                // Only lines of 40 hex characters, a space and a name are taken. Peeled "^" lines
                // and anything else fail this test and are ignored.
                if (space == 40 && GitSha1ObjectId.TryParse(lineSpan[..space], out var id))
                {
                    var name = lineSpan[(space + 1)..].TrimStart();

                    if (name.StartsWith(prefix))
                    {
                        refs[name[prefix.Length..].ToString()] = id;
                    }
                }
            }
        }

        return refs;
    }

    [DoesNotReturn]
    internal static GitObject ThrowObjectNotFound(in GitSha1ObjectId id) => throw new ArgumentException($"Object {id} not found.");

    [DoesNotReturn]
    internal static TObject ThrowObjectNotFound<TObject>(in GitSha1ObjectId id) where TObject : GitObject => throw new ArgumentException($"{typeof(TObject).Name} {id} not found.");

    [GeneratedRegex("^\\[\\s*remote\\s+\"(?<1>[^\"]+)\"\\s*\\]", RegexOptions.ExplicitCapture)]
    private static partial Regex RemoteConfigSectionRegex();

    [GeneratedRegex("^\\s*url\\s*=\\s*(?<1>\\S+)", RegexOptions.ExplicitCapture)]
    private static partial Regex RemoteConfigUrlValueRegex();
}
