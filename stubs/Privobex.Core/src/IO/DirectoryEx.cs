// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>Directory helpers over <see cref="Directory"/>.</summary>
public static class DirectoryEx
{
    public static bool Exists(string path) => Directory.Exists(path);

    public static void Create(string path) => Directory.CreateDirectory(path);

    /// <summary>The directory's metadata; DirectoryNotFoundException when it is not there.</summary>
    public static SlimDirectoryInfo GetInfo(string path)
    {
        var info = new DirectoryInfo(path);
        if (!info.Exists)
            throw new DirectoryNotFoundException("Directory not found: " + path);
        return new SlimDirectoryInfo(info);
    }

    /// <summary>Deletes the directory with all it holds, read-only files too; a missing directory is no error.</summary>
    public static void Delete(string path)
    {
        if (!Directory.Exists(path))
            return;
        Clear(path);
        Directory.Delete(path, false);
    }

    /// <summary>Deletes everything inside the directory and keeps the directory (creating it when missing).</summary>
    public static void Clear(string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            return;
        }

        var root = new DirectoryInfo(path);
        foreach (var file in root.EnumerateFiles())
        {
            if ((file.Attributes & FileAttributes.ReadOnly) != 0)
                file.Attributes &= ~FileAttributes.ReadOnly;
            file.Delete();
        }
        foreach (var dir in root.EnumerateDirectories())
        {
            if ((dir.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                dir.Delete(false);
                continue;
            }
            Clear(dir.FullName);
            dir.Delete(false);
        }
    }

    public static void Move(string sourceDirName, string destDirName) => Directory.Move(sourceDirName, destDirName);

    /// <summary>
    /// The files and directories under <paramref name="path"/> whose path relative to it (with '/')
    /// the mask matches; subdirectories are walked only when the mask recurses.
    /// </summary>
    public static IList<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext mask)
    {
        if (mask == null)
            throw new ArgumentNullException(nameof(mask));

        var results = new List<SlimFileSystemInfo>();
        var root = new DirectoryInfo(path);
        if (!root.Exists)
            return results;

        Walk(root, string.Empty);
        return results;

        void Walk(DirectoryInfo dir, string relativePrefix)
        {
            foreach (var item in dir.EnumerateFileSystemInfos())
            {
                var relativePath = relativePrefix + item.Name;
                if (item is DirectoryInfo subdir)
                {
                    if (mask.IsMatch(relativePath))
                        results.Add(new SlimDirectoryInfo(subdir));
                    if (mask.Recurse && (subdir.Attributes & FileAttributes.ReparsePoint) == 0)
                        Walk(subdir, relativePath + "/");
                }
                else if (item is FileInfo file && mask.IsMatch(relativePath))
                {
                    results.Add(new SlimFileInfo(file));
                }
            }
        }
    }
}
