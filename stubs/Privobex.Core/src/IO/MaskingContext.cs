// Replacement for the maker's core library: only the members this product calls.
using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.IO;

/// <summary>
/// Include and exclude masks over relative paths: '*' matches within one part, '**' any number of
/// parts, '?' one character; a path matches when an include matches and no exclude does. An exclude
/// that matches a directory also excludes what is under it.
/// </summary>
public sealed class MaskingContext
{
    private readonly Regex[] includes;
    private readonly Regex[] excludes;

    /// <summary>Every item directly in the directory.</summary>
    public static MaskingContext Default { get; } = new(["*"], []);

    /// <summary>Every item, at any depth.</summary>
    public static MaskingContext IncludeAll { get; } = new(["**"], []);

    public MaskingContext(IEnumerable<string> includes, IEnumerable<string> excludes)
    {
        this.Includes = (includes ?? []).Where(m => !string.IsNullOrEmpty(m)).ToArray();
        this.Excludes = (excludes ?? []).Where(m => !string.IsNullOrEmpty(m)).ToArray();
        if (this.Includes.Count == 0)
            this.Includes = ["**"];
        this.includes = this.Includes.Select(m => ToRegex(m, false)).ToArray();
        this.excludes = this.Excludes.Select(m => ToRegex(m, true)).ToArray();
    }

    public IReadOnlyList<string> Includes { get; }
    public IReadOnlyList<string> Excludes { get; }

    /// <summary>True when a mask reaches below the top directory.</summary>
    public bool Recurse => this.Includes.Any(m => m.Contains("**") || m.IndexOfAny(['/', '\\']) >= 0);

    /// <summary>True when every item at any depth matches.</summary>
    public bool MatchAll => this.Excludes.Count == 0 && this.Includes.Any(m => m == "**" || m == "**/*" || m == "**\\*");

    public bool IsMatch(string relativePath)
    {
        if (relativePath == null)
            return false;
        var path = relativePath.Replace('\\', '/').Trim('/');
        return this.includes.Any(r => r.IsMatch(path)) && !this.excludes.Any(r => r.IsMatch(path));
    }

    private static Regex ToRegex(string mask, bool matchDescendants)
    {
        var m = mask.Replace('\\', '/').Trim('/');
        var sb = new StringBuilder("^");
        for (int i = 0; i < m.Length; i++)
        {
            char c = m[i];
            if (c == '*')
            {
                if (i + 1 < m.Length && m[i + 1] == '*')
                {
                    i++;
                    if (i + 1 < m.Length && m[i + 1] == '/')
                    {
                        i++;
                        sb.Append("(.*/)?");
                    }
                    else
                    {
                        sb.Append(".*");
                    }
                }
                else
                {
                    sb.Append("[^/]*");
                }
            }
            else if (c == '?')
            {
                sb.Append("[^/]");
            }
            else
            {
                sb.Append(Regex.Escape(c.ToString()));
            }
        }
        sb.Append(matchDescendants ? "(/.*)?$" : "$");
        var options = RegexOptions.CultureInvariant | RegexOptions.Singleline;
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            options |= RegexOptions.IgnoreCase;
        return new Regex(sb.ToString(), options);
    }

    public override string ToString() => string.Join(", ", this.Includes) + (this.Excludes.Count > 0 ? " except " + string.Join(", ", this.Excludes) : string.Empty);
}
