// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

[Serializable]
public sealed class SlimFileInfo : SlimFileSystemInfo
{
    public SlimFileInfo(string fullName, DateTime lastModified, long size, FileAttributes fileAttributes)
        : base(fullName, lastModified, fileAttributes)
    {
        this.Size = size;
    }

    public long Size { get; }

    internal static SlimFileInfo FromFileInfo(FileInfo info) => new(info.FullName, info.LastWriteTimeUtc, info.Length, info.Attributes);
}
