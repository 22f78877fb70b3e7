/*
 * Thin Mono.Unix wrappers that create directories, open files and set permissions, taking POSIX
 * mode bits as a plain int.
 */
using System.IO;
using Mono.Unix;

namespace Privobex.Agents;

internal static class LinuxFileOperations
{
    public static void CreateDirectory(string path, int posixFileMode)
    {
        var di = new UnixDirectoryInfo(path);
        // An existing directory is left alone, so its mode is not changed.
        if (!di.Exists)
            di.Create((Mono.Unix.Native.FilePermissions)posixFileMode);
    }
    public static Stream OpenFile(string path, FileMode fileMode, FileAccess fileAccess, int posixFileMode)
    {
        return new UnixFileInfo(path).Open(
            fileMode,
            fileAccess,
            (Mono.Unix.Native.FilePermissions)posixFileMode
        );
    }
    public static void SetFileMode(string path, int posixFileMode)
    {
        var info = new UnixFileInfo(path);
        // Applies the bits directly to an existing file.
        info.FileAccessPermissions = (FileAccessPermissions)posixFileMode;
    }
}
