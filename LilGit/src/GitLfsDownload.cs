/*
 * Models a batch of Git LFS blob downloads, keyed by string, where each entry is either already on
 * disk, still streaming from an HTTP response, or failed with a stored exception. Callers ask each
 * entry for its file. A downloading entry streams the response into lfs/incomplete, checks its
 * length and SHA-256 against the expected object, and then moves it into lfs/objects. Disposing
 * the batch releases every entry's resources once, which for a downloading entry means disposing
 * its HTTP response.
 */
using System.Buffers;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LilGit;

public readonly record struct GitLfsObject(
    string Oid,
    long Size);
public sealed record GitBatchLfsBlobOptions(
    GitRemoteConnectionInfo ConnectionInfo,
    ImmutableArray<GitLfsObject> Objects,
    string? Ref = default);
public sealed class GitLfsDownloadBatch
    : IDisposable
{
    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    bool disposed;

    internal GitLfsDownloadBatch(Dictionary<string, GitLfsBlobDownload> blobs)
    {
        // The frozen copy fixes the set of entries once the batch is built.
        Blobs = blobs.ToFrozenDictionary();
    }

    public FrozenDictionary<string, GitLfsBlobDownload> Blobs { get; }

    public void Dispose()
    {
        if (!disposed)
        {
            foreach (var (_, blob) in Blobs)
            {
                blob.InternalDispose();
            }
            disposed = true;
        }
    }
}
public abstract class GitLfsBlobDownload
{
    /// <summary>
    /// Being private, this constructor can only be reached from nested types, so the three nested
    /// classes below are the only possible subclasses.
    /// </summary>
    private GitLfsBlobDownload(GitRepository repository, GitLfsObject lfsObject)
    {
        Repository = repository;
        Object = lfsObject;
    }

    public GitRepository Repository { get; }
    public GitLfsObject Object { get; }

    public abstract long BytesReceived { get; }

    public abstract Task<FileInfo> GetBlobFileAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Only the owning batch releases resources, through its Dispose.
    /// </summary>
    internal abstract void InternalDispose();

    internal sealed class LocalBlob(
        GitRepository repository,
        FileInfo fileInfo,
        GitLfsObject lfsObject)
        : GitLfsBlobDownload(repository, lfsObject)
    {
        readonly FileInfo blobFile = fileInfo;

        /// <summary>
        /// A blob already on disk counts as fully received.
        /// </summary>
        public override long BytesReceived => Object.Size;

        public override Task<FileInfo> GetBlobFileAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(blobFile);

        internal override void InternalDispose()
        {
        }
    }

    internal sealed class DownloadingBlob(
        GitRepository repository,
        GitLfsObject lfsObject,
        HttpResponseMessage response)
        : GitLfsBlobDownload(repository, lfsObject)
    {
        /// <summary>
        /// Written with Interlocked.Add during the copy and read with Volatile.Read, so another
        /// thread can poll progress while the download runs.
        /// </summary>
        long bytesReceived;
        readonly HttpResponseMessage response = response;

        public override long BytesReceived => Volatile.Read(in bytesReceived);

        public override async Task<FileInfo> GetBlobFileAsync(CancellationToken cancellationToken = default)
        {
            // The oid becomes a file name, and its first four characters become two directory
            // names, so it is checked before any path is built.
            if (!IsSha256HexString(Object.Oid))
            {
                throw new InvalidDataException($"Object id is not a SHA-256 hex string: {Object.Oid}");
            }

            // Read the blob into a temp file in an "incomplete" directory

            var incompleteDirectory = Path.Combine(Repository.RepositoryPath, "lfs", "incomplete");
            Directory.CreateDirectory(incompleteDirectory);

            var incompletePath = Path.Combine(incompleteDirectory, Object.Oid);

            try
            {
                {
                    // ReadWrite is needed because the same stream is rewound and hashed after
                    // writing. Create truncates any leftover file from an earlier attempt.
                    await using var outputStream = File.Open(incompletePath, new FileStreamOptions
                    {
                        Access = FileAccess.ReadWrite,
                        Mode = FileMode.Create,
                        Options = FileOptions.Asynchronous
                    });

                    await using var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken)
                        .ConfigureAwait(false);

                    // The pooled buffer is returned in the finally block even if the read or the
                    // write throws.
                    var copyBuffer = ArrayPool<byte>.Shared.Rent(81920);
                    try
                    {
                        // Copies until ReadAsync returns 0, which marks the end of the response
                        // body.
                        while (await responseStream.ReadAsync(copyBuffer, cancellationToken).ConfigureAwait(false) is var bytesRead and not 0)
                        {
                            await outputStream.WriteAsync(copyBuffer.AsMemory(0, bytesRead),
                                cancellationToken).ConfigureAwait(false);
                            Interlocked.Add(ref bytesReceived, bytesRead);
                        }
                    }
                    finally
                    {
                        ArrayPool<byte>.Shared.Return(copyBuffer);
                    }

                    // For example, if 1,000 bytes were expected and only 900 arrived, the download
                    // fails here before any hashing is done.
                    if (outputStream.Length != Object.Size)
                    {
                        throw new InvalidDataException($"Remote object size ({outputStream.Length}) " +
                            $"does not match expected size ({Object.Size}).");
                    }

                    // Validate the blob

                    outputStream.Position = 0;

                    // Position was reset to 0 above, so the hash covers the whole written file.
                    var hash = await SHA256.HashDataAsync(outputStream, cancellationToken).ConfigureAwait(false);

                    // The expected hash is compared as bytes, so an oid written in upper or lower
                    // case hex matches either way.
                    if (!hash.AsSpan().SequenceEqual(Convert.FromHexString(Object.Oid)))
                    {
                        throw new InvalidDataException($"Remote object failed hash validation. " +
                            $"Expected: {Object.Oid}; Actual: {Convert.ToHexStringLower(hash)}");
                    }
                }
                
                // Place the blob in the cache directory
                
                var objectsDirectory = Path.Combine(Repository.RepositoryPath, "lfs", "objects",
                    Object.Oid.Substring(0, 2), Object.Oid.Substring(2, 2));

                // Both streams were closed when the inner block ended, so the file can be moved.
                // For example, an oid starting with "ab12" lands in lfs/objects/ab/12/<oid>.
                Directory.CreateDirectory(objectsDirectory);

                var objectPath = Path.Combine(objectsDirectory, Object.Oid);

                // An existing copy at the target path is replaced.
                File.Move(incompletePath, objectPath, overwrite: true);

                return new FileInfo(objectPath);
            }
            catch
            {
                // On any failure, including cancellation, the partial file is deleted and the
                // original exception is rethrown with its stack intact.
                try
                {
                    File.Delete(incompletePath);
                }
                catch
                {
                    // Ignore exceptions deleting a temporary file on failure
                    // ...there isn't much else better we can do at that point
                }

                throw;
            }
        }

        internal override void InternalDispose()
            => response.Dispose();

        private static bool IsSha256HexString(string? oid)
        {
            // SHA256.HashSizeInBytes is 32, so a valid oid has exactly 64 characters.
            if (oid is null || oid.Length != SHA256.HashSizeInBytes * 2)
            {
                return false;
            }

            foreach (var c in oid)
            {
                // IsAsciiHexDigit accepts both upper- and lower-case letters a to f.
                if (!char.IsAsciiHexDigit(c))
                {
                    return false;
                }
            }

            return true;
        }
    }

    internal sealed class FailedBlob(
        GitRepository repository,
        GitLfsObject lfsObject,
        Exception exception)
        : GitLfsBlobDownload(repository, lfsObject)
    {
        Exception exception = exception;

        /// <summary>
        /// A failed blob reports that no bytes were received.
        /// </summary>
        public override long BytesReceived => 0;

        /// <summary>
        /// The method is not async, so the stored exception is thrown directly from the call rather
        /// than returned in a faulted task.
        /// </summary>
        public override Task<FileInfo> GetBlobFileAsync(CancellationToken cancellationToken = default)
            => throw exception;

        internal override void InternalDispose()
        {
        }
    }
}
