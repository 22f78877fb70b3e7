// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>A file found by <see cref="ISourceFileSystem"/>.</summary>
public sealed class SimpleFileInfo
{
    public SimpleFileInfo(string fullName, DateTime lastWriteTimeUtc)
    {
        this.FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
        this.LastWriteTimeUtc = lastWriteTimeUtc;
    }

    public string FullName { get; }
    public DateTime LastWriteTimeUtc { get; }
}
