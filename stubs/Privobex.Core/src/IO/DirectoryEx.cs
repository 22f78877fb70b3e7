// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>Directory helpers over System.IO.</summary>
public static class DirectoryEx
{
    public static bool Exists(string path) => Directory.Exists(path);
    public static void Create(string path) => Directory.CreateDirectory(path);
    public static SlimDirectoryInfo GetInfo(string path)
    {
        var info = new DirectoryInfo(path);
        if (!info.Exists)
            throw new DirectoryNotFoundException("Directory not found: " + path);
        return SlimDirectoryInfo.FromDirectoryInfo(info);
    }
    /// <summary>Lists entries under the path that match the mask (recursing when the mask does), parents before children.</summary>
    public static IList<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext mask)
    {
        if (mask == null)
            throw new ArgumentNullException(nameof(mask));

        var root = new DirectoryInfo(path);
        var rootLength = root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1;
        var result = new List<SlimFileSystemInfo>();
        var pending = new Queue<DirectoryInfo>();
        pending.Enqueue(root);
        while (pending.Count > 0)
        {
            foreach (var entry in pending.Dequeue().EnumerateFileSystemInfos())
            {
                var relative = entry.FullName.Substring(Math.Min(rootLength, entry.FullName.Length));
                if (entry is DirectoryInfo dir)
                {
                    if (mask.MatchAll || mask.IsMatch(relative))
                        result.Add(SlimDirectoryInfo.FromDirectoryInfo(dir));
                    if (mask.Recurse)
                        pending.Enqueue(dir);
                }
                else if (entry is FileInfo file && (mask.MatchAll || mask.IsMatch(relative)))
                {
                    result.Add(SlimFileInfo.FromFileInfo(file));
                }
            }
        }
        return result;
    }
    /// <summary>Deletes the directory and everything in it; a missing directory is ignored.</summary>
    public static void Delete(string path)
    {
        if (!Directory.Exists(path))
            return;
        Clear(path);
        Directory.Delete(path, false);
    }
    /// <summary>Deletes everything inside the directory, clearing read-only attributes, and keeps the directory.</summary>
    public static void Clear(string path)
    {
        if (!Directory.Exists(path))
            return;
        foreach (var file in Directory.EnumerateFiles(path))
            FileEx.Delete(file);
        foreach (var dir in Directory.EnumerateDirectories(path))
            Delete(dir);
    }
    public static void Move(string sourceDirName, string destDirName) => Directory.Move(sourceDirName, destDirName);
}
