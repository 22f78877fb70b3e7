using Privobex.Agents;
using Privobex.IO;

namespace Privobex.BuildMaster.Files;

/// <summary>
/// The older directory listing of the server overview's file browser, read through an agent's file operations.
/// </summary>
public static class FileOperationsExecuterExtensions
{
    /// <summary>
    /// The directory the command names with its files and subdirectories (one level, the subdirectories listed
    /// empty); paths are full when the command asks for that, else relative to the directory.
    /// </summary>
    public static GetDirectoryEntryResult GetDirectoryEntry(this IFileOperationsExecuter fileOps, GetDirectoryEntryCommand command)
    {
        string PathOf(SlimFileSystemInfo i) => command.IncludeRootPath ? i.FullName : i.Name;

        var items = fileOps.GetFileSystemInfosAsync(command.Path, MaskingContext.Default).GetAwaiter().GetResult();
        var name = PathEx.GetFileName(command.Path.TrimEnd('/', '\\'));
        var entry = new DirectoryEntryInfo(name, command.IncludeRootPath ? command.Path : string.Empty,
            items.OfType<SlimDirectoryInfo>().Select(d => new DirectoryEntryInfo(d.Name, PathOf(d))),
            items.OfType<SlimFileInfo>().Select(f => new FileEntryInfo(f.Name, PathOf(f))));
        return new GetDirectoryEntryResult(entry, []);
    }
}
