using System.Collections.Concurrent;

namespace Privobex.Agents;

/// <summary>
/// Agent-side table of files opened by the remote file commands, keyed by the id handed back to
/// the caller.
/// </summary>
internal static class RemoteFileHost
{
    private static readonly ConcurrentDictionary<Guid, OpenHostedFile> openFiles = new();

    /// <summary>Returns the file id, its current length, and no prefetched data.</summary>
    public static Task<Tuple<Guid, long, byte[]>> OpenFileAsync(string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
    {
        var file = OpenHostedFile.Open(fileName, fileMode, fileAccess, fileShare);
        var id = Guid.NewGuid();
        openFiles[id] = file;
        return Task.FromResult(Tuple.Create(id, file.Length, Array.Empty<byte>()));
    }
    public static Task<byte[]> ReadFileAsync(Guid fileId, long offset, int length) => GetFile(fileId).ReadAsync(offset, length);
    public static Task WriteFileAsync(Guid fileId, long offset, ReadOnlyMemory<byte> data) => GetFile(fileId).WriteAsync(offset, data);
    public static void SetFileLength(Guid fileId, long length) => GetFile(fileId).SetLength(length);
    public static async Task CloseFile(Guid fileId)
    {
        if (openFiles.TryRemove(fileId, out var file))
            await file.DisposeAsync().ConfigureAwait(false);
    }

    private static OpenHostedFile GetFile(Guid fileId)
    {
        return openFiles.TryGetValue(fileId, out var file) ? file : throw new InvalidOperationException("File " + fileId + " is not open.");
    }
}
