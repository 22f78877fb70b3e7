// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

public sealed class SlimFileInfo : SlimFileSystemInfo
{
    public SlimFileInfo(string fullName, DateTime lastModified, long size, FileAttributes fileAttributes)
        : base(fullName, lastModified, fileAttributes)
    {
        this.Size = size;
    }

    public SlimFileInfo(FileInfo info)
        : this(info.FullName, info.LastWriteTimeUtc, info.Length, info.Attributes)
    {
    }

    /// <summary>Length in bytes.</summary>
    public long Size { get; }
    public bool IsReadOnly => (this.Attributes & FileAttributes.ReadOnly) != 0;
}
