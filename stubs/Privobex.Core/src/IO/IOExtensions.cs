// Replacement for the maker's core library: only the members this product calls.
using System.IO.Compression;

namespace Privobex.IO;

/// <summary>Helpers on paths and zip entries that work whichever separator a path or archive uses, and a stream copy that reports its progress.</summary>
public static class IOExtensions
{
    /// <summary>The path ending in a separator: the one it already uses ('\' for a path with only backslashes, else '/').</summary>
    public static string EnsureTrailingDirectorySeparator(this string path)
    {
        if (string.IsNullOrEmpty(path) || path.EndsWith("/") || path.EndsWith("\\"))
            return path;
        return path + (path.Contains("\\") && !path.Contains("/") ? "\\" : "/");
    }

    /// <summary>Whether the entry stands for a directory (its name ends in a separator).</summary>
    public static bool IsDirectory(this ZipArchiveEntry entry) => entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");

    /// <summary>The entry's full name with '/' separating its parts.</summary>
    public static string NormalizedFullName(this ZipArchiveEntry entry) => entry.FullName.Replace('\\', '/');

    /// <summary>Copies the stream as Stream.CopyToAsync does, telling <paramref name="bytesCopied"/> the running total after each buffer.</summary>
    public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, CancellationToken cancellationToken, Action<long> bytesCopied)
    {
        var buffer = new byte[bufferSize];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
            total += read;
            bytesCopied?.Invoke(total);
        }
    }
}
