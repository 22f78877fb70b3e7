// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using System.Threading;

namespace Privobex.DependencyScan;

/// <summary>The file system a scanner reads the project from (local, or a server's through its agent).</summary>
public interface ISourceFileSystem
{
    string Combine(string path1, string path2);
    ValueTask<bool> FileExistsAsync(string path, CancellationToken cancellationToken);
    IAsyncEnumerable<SimpleFileInfo> FindFilesAsync(string path, string filter, bool recursive, CancellationToken cancellationToken);
    string GetDirectoryName(string path);
    string GetFileName(string path);
    string GetFileNameWithoutExtension(string path);
    bool IsDirectoryAsync(string path);
    Task<Stream> OpenReadAsync(string path, CancellationToken cancellationToken);
}
