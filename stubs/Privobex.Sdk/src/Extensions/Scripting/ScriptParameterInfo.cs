// Replacement for the maker's SDK library: only the members this product calls.
using System.Text;
using Privobex.Extensibility.ScriptLanguages;

namespace Privobex.Extensions.Scripting;

/// <summary>
/// A parameter a script declares in a header: <c>Name[?][=default] [in|out|static|dynamic] [description]</c>,
/// with an optional trailing description after "--".
/// </summary>
public sealed class ScriptParameterInfo
{
    public ScriptParameterInfo(string name, string description = null, string defaultValue = null, bool optional = false, ScriptParameterUsage usage = ScriptParameterUsage.Default)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentNullException(nameof(name));
        this.Name = name;
        this.Description = description;
        this.DefaultValue = defaultValue;
        this.Optional = optional || defaultValue != null;
        this.Usage = usage;
    }

    public string Name { get; }
    public string Description { get; }
    public string DefaultValue { get; }
    public bool Optional { get; }
    public ScriptParameterUsage Usage { get; }
    public string Type { get; init; }
    public string Value { get; init; }

    /// <summary>Reads one header line; an empty or malformed line throws <see cref="FormatException"/>.</summary>
    public static ScriptParameterInfo Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            throw new FormatException("The parameter header is empty.");

        text = text.Trim();
        string description = null;
        int dash = text.IndexOf("--", StringComparison.Ordinal);
        if (dash >= 0)
        {
            description = text.Substring(dash + 2).Trim();
            text = text.Substring(0, dash).Trim();
        }

        var parts = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            throw new FormatException("The parameter has no name.");

        var head = parts[0];
        string defaultValue = null;
        int eq = head.IndexOf('=');
        if (eq >= 0)
        {
            defaultValue = head.Substring(eq + 1);
            head = head.Substring(0, eq);
        }
        bool optional = head.EndsWith("?");
        head = head.TrimEnd('?');
        if (head.StartsWith("$"))
            head = head.Substring(1);
        if (head.Length == 0 || !head.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.'))
            throw new FormatException("Invalid parameter name: \"" + parts[0] + "\".");

        var usage = ScriptParameterUsage.Default;
        var rest = new StringBuilder();
        for (int i = 1; i < parts.Length; i++)
        {
            switch (parts[i].ToLowerInvariant())
            {
                case "out":
                    usage |= ScriptParameterUsage.Out;
                    break;
                case "in":
                    break;
                case "static":
                    usage |= ScriptParameterUsage.Static;
                    break;
                case "dynamic":
                    usage |= ScriptParameterUsage.Dynamic;
                    break;
                default:
                    if (rest.Length > 0)
                        rest.Append(' ');
                    rest.Append(parts[i]);
                    break;
            }
        }
        if (description == null && rest.Length > 0)
            description = rest.ToString();

        return new ScriptParameterInfo(head, description, defaultValue, optional, usage);
    }
}
