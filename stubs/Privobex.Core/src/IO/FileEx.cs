// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>File helpers over System.IO.</summary>
public static class FileEx
{
    public static bool Exists(string path) => File.Exists(path);
    public static SlimFileInfo GetInfo(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists)
            throw new FileNotFoundException("File not found: " + path, path);
        return SlimFileInfo.FromFileInfo(info);
    }
    public static void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);
    /// <summary>Deletes the file, clearing a read-only attribute first; a missing file is ignored.</summary>
    public static void Delete(string path)
    {
        if (!File.Exists(path))
            return;
        var attributes = File.GetAttributes(path);
        if ((attributes & FileAttributes.ReadOnly) != 0)
            File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
        File.Delete(path);
    }
    public static void Move(string sourceFileName, string destFileName, bool overwrite)
    {
        if (overwrite && File.Exists(destFileName))
            Delete(destFileName);
        File.Move(sourceFileName, destFileName);
    }
    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => new(path, mode, access, share);
    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, FileOptions options) => new(path, mode, access, share, 4096, options);
    public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);
    public static void SetAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);
    public static void SetLastWriteTime(string path, DateTime lastWriteTime)
    {
        if (lastWriteTime.Kind == DateTimeKind.Local)
            File.SetLastWriteTime(path, lastWriteTime);
        else
            File.SetLastWriteTimeUtc(path, lastWriteTime);
    }
}
