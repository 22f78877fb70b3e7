// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

[Serializable]
public sealed class SlimDirectoryInfo : SlimFileSystemInfo
{
    public SlimDirectoryInfo(string fullName, DateTime lastModified, FileAttributes fileAttributes)
        : base(fullName, lastModified, fileAttributes | FileAttributes.Directory)
    {
    }

    internal static SlimDirectoryInfo FromDirectoryInfo(DirectoryInfo info) => new(info.FullName, info.LastWriteTimeUtc, info.Attributes);
}
