// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>File helpers over <see cref="File"/> that give <see cref="SlimFileInfo"/>s and handle read-only targets.</summary>
public static class FileEx
{
    public static bool Exists(string path) => File.Exists(path);

    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => new(path, mode, access, share);

    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share, FileOptions options) => new(path, mode, access, share, 4096, options);

    public static FileStream Open(string path, FileMode mode, FileAccess access) => new(path, mode, access);

    /// <summary>The file's metadata; FileNotFoundException when it is not there.</summary>
    public static SlimFileInfo GetInfo(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists)
            throw new FileNotFoundException("File not found: " + path, path);
        return new SlimFileInfo(info);
    }

    public static void Copy(string sourceFileName, string destFileName, bool overwrite)
    {
        if (overwrite)
            ClearReadOnly(destFileName);
        File.Copy(sourceFileName, destFileName, overwrite);
    }

    public static void Move(string sourceFileName, string destFileName, bool overwrite)
    {
        if (File.Exists(destFileName))
        {
            if (!overwrite)
                throw new IOException("File already exists: " + destFileName);
            ClearReadOnly(destFileName);
            File.Delete(destFileName);
        }
        File.Move(sourceFileName, destFileName);
    }

    /// <summary>Deletes the file, read-only or not; a missing file is no error.</summary>
    public static void Delete(string path)
    {
        if (!File.Exists(path))
            return;
        ClearReadOnly(path);
        File.Delete(path);
    }

    public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);

    public static void SetAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);

    public static void SetLastWriteTime(string path, DateTime lastWriteTime)
    {
        if (lastWriteTime.Kind == DateTimeKind.Local)
            File.SetLastWriteTime(path, lastWriteTime);
        else
            File.SetLastWriteTimeUtc(path, lastWriteTime);
    }

    private static void ClearReadOnly(string path)
    {
        if (!File.Exists(path))
            return;
        var attributes = File.GetAttributes(path);
        if ((attributes & FileAttributes.ReadOnly) != 0)
            File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
    }
}
