// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>
/// Path helpers that work on paths of any machine: both '/' and '\' separate parts, and
/// <see cref="Combine(string[])"/> joins with this machine's separator.
/// </summary>
public static class PathEx
{
    private static readonly char[] Separators = ['/', '\\'];

    public static string Combine(params string[] paths) => Combine(Path.DirectorySeparatorChar, paths);

    public static string Combine(string path1, string path2) => Combine(Path.DirectorySeparatorChar, path1, path2);

    /// <summary>Joins the parts with the separator; a rooted part starts over.</summary>
    public static string Combine(char separator, params string[] paths)
    {
        if (paths == null)
            throw new ArgumentNullException(nameof(paths));

        string result = string.Empty;
        foreach (var p in paths)
        {
            if (p == null)
                throw new ArgumentNullException(nameof(paths));
            if (p.Length == 0)
                continue;
            if (result.Length == 0 || IsPathRooted(p))
            {
                result = p;
                continue;
            }
            var head = result.TrimEnd(Separators);
            result = head.Length == 0
                ? result.Substring(0, 1) + p.TrimStart(Separators)
                : head + separator + p.TrimStart(Separators);
        }
        return result;
    }

    /// <summary>Everything before the last separator; null for a root or null path.</summary>
    public static string GetDirectoryName(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        var trimmed = path.Length > 1 ? path.TrimEnd(Separators) : path;
        int index = trimmed.LastIndexOfAny(Separators);
        if (index < 0)
            return trimmed.Length == 2 && trimmed[1] == ':' ? null : string.Empty;
        if (index == 0)
            return trimmed.Length == 1 ? null : trimmed.Substring(0, 1);
        if (index == 2 && trimmed[1] == ':')
            return trimmed.Length == 3 ? null : trimmed.Substring(0, 3);
        return trimmed.Substring(0, index);
    }

    /// <summary>Everything after the last separator.</summary>
    public static string GetFileName(string path)
    {
        if (path == null)
            return null;
        int index = path.LastIndexOfAny(Separators);
        return index < 0 ? path : path.Substring(index + 1);
    }

    /// <summary>True for "/x", "\x" and "C:\x".</summary>
    public static bool IsPathRooted(string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        if (path[0] == '/' || path[0] == '\\')
            return true;
        return path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]);
    }

    /// <summary>The path with every separator as <paramref name="separator"/>, "." parts dropped, ".." parts applied, and no trailing separator.</summary>
    public static string MakeCanonical(string path, char separator)
    {
        if (string.IsNullOrEmpty(path))
            return path;

        bool rooted = path[0] == '/' || path[0] == '\\';
        var parts = new List<string>();
        foreach (var part in path.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
        {
            if (part == ".")
                continue;
            if (part == ".." && parts.Count > 0 && parts[parts.Count - 1] != ".." && !(parts.Count == 1 && parts[0].EndsWith(":", StringComparison.Ordinal)))
            {
                parts.RemoveAt(parts.Count - 1);
                continue;
            }
            if (part == ".." && rooted && parts.Count == 0)
                continue;
            parts.Add(part);
        }

        var result = string.Join(separator.ToString(), parts);
        if (rooted)
            result = separator + result;
        else if (parts.Count == 1 && parts[0].EndsWith(":", StringComparison.Ordinal))
            result += separator;
        return result.Length == 0 ? (rooted ? separator.ToString() : ".") : result;
    }

    public static string MakeCanonical(string path) => MakeCanonical(path, Path.DirectorySeparatorChar);
}
