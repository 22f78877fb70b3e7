// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>The metadata of a file or directory on any machine, local or remote.</summary>
public abstract class SlimFileSystemInfo
{
    private protected SlimFileSystemInfo(string fullName, DateTime lastModified, FileAttributes fileAttributes)
    {
        this.FullName = fullName ?? throw new ArgumentNullException(nameof(fullName));
        this.LastWriteTimeUtc = lastModified.Kind == DateTimeKind.Local ? lastModified.ToUniversalTime() : DateTime.SpecifyKind(lastModified, DateTimeKind.Utc);
        this.Attributes = fileAttributes;
    }

    public string FullName { get; }
    /// <summary>The last part of <see cref="FullName"/>, after '/' or '\'.</summary>
    public string Name => PathEx.GetFileName(this.FullName.TrimEnd('/', '\\'));
    public string DirectoryName => PathEx.GetDirectoryName(this.FullName);
    public DateTime LastWriteTimeUtc { get; }
    public FileAttributes Attributes { get; }

    public override string ToString() => this.FullName;
}
