// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>Metadata of a file or directory, local or remote.</summary>
[Serializable]
public abstract class SlimFileSystemInfo
{
    private protected SlimFileSystemInfo(string fullName, DateTime lastModified, FileAttributes fileAttributes)
    {
        this.FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
        this.LastWriteTimeUtc = lastModified.Kind == DateTimeKind.Local ? lastModified.ToUniversalTime() : DateTime.SpecifyKind(lastModified, DateTimeKind.Utc);
        this.Attributes = fileAttributes;
    }

    public string FullName { get; }
    public string Name => PathEx.GetFileName(this.FullName);
    public DateTime LastWriteTimeUtc { get; }
    public FileAttributes Attributes { get; }

    public override string ToString() => this.FullName;
}
