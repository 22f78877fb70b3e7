// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

public sealed class SlimDirectoryInfo : SlimFileSystemInfo
{
    public SlimDirectoryInfo(string fullName, DateTime lastModified, FileAttributes fileAttributes)
        : base(fullName, lastModified, fileAttributes | FileAttributes.Directory)
    {
    }

    public SlimDirectoryInfo(DirectoryInfo info)
        : this(info.FullName, info.LastWriteTimeUtc, info.Attributes)
    {
    }
}
