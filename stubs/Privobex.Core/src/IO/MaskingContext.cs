// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.IO;

/// <summary>
/// Include and exclude masks matched against paths relative to a root: "*" matches within one path
/// segment, "**" across segments and "?" one character. A mask that can match below the top level
/// ("**" or a separator) makes listings recurse.
/// </summary>
[Serializable]
public sealed class MaskingContext
{
    public MaskingContext(IEnumerable<string> includes, IEnumerable<string> excludes)
    {
        this.Includes = (includes ?? []).Where(m => !string.IsNullOrEmpty(m)).ToArray();
        this.Excludes = (excludes ?? []).Where(m => !string.IsNullOrEmpty(m)).ToArray();
        if (this.Includes.Length == 0)
            this.Includes = ["**"];

        this.Recurse = this.Includes.Any(m => m.Contains("**") || m.IndexOfAny(['/', '\\']) >= 0);
        this.MatchAll = this.Excludes.Length == 0 && this.Includes.Contains("**");
    }

    /// <summary>Every file and directory, at any depth.</summary>
    public static MaskingContext Default { get; } = new(["**"], []);

    public string[] Includes { get; }
    public string[] Excludes { get; }
    public bool Recurse { get; }
    public bool MatchAll { get; }

    /// <summary>True when the relative path matches an include mask and no exclude mask.</summary>
    public bool IsMatch(string relativePath)
    {
        if (relativePath == null)
            return false;
        var path = relativePath.Replace('\\', '/').TrimStart('/');
        return this.Includes.Any(m => ToRegex(m).IsMatch(path)) && !this.Excludes.Any(m => ToRegex(m).IsMatch(path));
    }

    private static Regex ToRegex(string mask)
    {
        var text = new StringBuilder("^");
        var m = mask.Replace('\\', '/').TrimStart('/');
        for (int i = 0; i < m.Length; i++)
        {
            char c = m[i];
            if (c == '*' && i + 1 < m.Length && m[i + 1] == '*')
            {
                text.Append(".*");
                i++;
                if (i + 1 < m.Length && m[i + 1] == '/')
                {
                    text.Append("/?");
                    i++;
                }
            }
            else if (c == '*')
                text.Append("[^/]*");
            else if (c == '?')
                text.Append("[^/]");
            else
                text.Append(Regex.Escape(c.ToString()));
        }
        return new Regex(text.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
