// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>Path helpers that work for either separator, so remote paths can be handled locally.</summary>
public static class PathEx
{
    public static string Combine(string path1, string path2) => Combine(Path.DirectorySeparatorChar, path1, path2);
    public static string Combine(char separator, string path1, string path2)
    {
        if (string.IsNullOrEmpty(path1))
            return path2 ?? string.Empty;
        if (string.IsNullOrEmpty(path2))
            return path1;
        if (IsPathRooted(path2))
            return path2;

        return path1.TrimEnd('/', '\\') + separator + path2.TrimStart('/', '\\');
    }
    public static bool IsPathRooted(string path)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        if (path[0] == '/' || path[0] == '\\')
            return true;
        return path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]);
    }
    /// <summary>The parent of a path; "/" for a top-level path, null when there is no separator.</summary>
    public static string GetDirectoryName(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        var trimmed = path.Length > 1 ? path.TrimEnd('/', '\\') : path;
        var index = trimmed.LastIndexOfAny(['/', '\\']);
        if (index < 0)
            return null;
        if (index == 0)
            return trimmed.Length > 1 ? trimmed.Substring(0, 1) : null;
        if (index == 2 && trimmed[1] == ':')
            return trimmed.Substring(0, 3);
        return trimmed.Substring(0, index);
    }
    public static string GetFileName(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;
        var index = path.LastIndexOfAny(['/', '\\']);
        return index < 0 ? path : path.Substring(index + 1);
    }
    /// <summary>Uses one separator throughout, drops empty and "." segments and resolves "..".</summary>
    public static string MakeCanonical(string path, char separator)
    {
        if (string.IsNullOrEmpty(path))
            return path;

        var rooted = path[0] == '/' || path[0] == '\\';
        var segments = new List<string>();
        foreach (var segment in path.Split('/', '\\'))
        {
            if (segment.Length == 0 || segment == ".")
                continue;
            if (segment == ".." && segments.Count > 0 && segments[segments.Count - 1] != "..")
                segments.RemoveAt(segments.Count - 1);
            else
                segments.Add(segment);
        }

        var result = string.Join(separator.ToString(), segments);
        return rooted ? separator + result : result;
    }
}
