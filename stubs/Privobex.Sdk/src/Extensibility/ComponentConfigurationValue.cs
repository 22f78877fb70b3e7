// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>A configured property value as written (unexpanded); null when the property is not set.</summary>
public readonly struct ComponentConfigurationValue : IEquatable<ComponentConfigurationValue>
{
    public ComponentConfigurationValue(string value) => this.Value = value;

    public string Value { get; }
    public bool HasValue => this.Value != null;

    public static implicit operator string(ComponentConfigurationValue value) => value.Value;

    /// <summary>The items of a list value as written ("@(a, b)"); a plain value is a list of one; null when not set.</summary>
    public static explicit operator string[](ComponentConfigurationValue value)
    {
        var text = value.Value?.Trim();
        if (text == null)
            return null;
        if (!(text.StartsWith("@(", StringComparison.Ordinal) && text.EndsWith(")", StringComparison.Ordinal)))
            return text.Length == 0 ? [] : [text];
        var items = new List<string>();
        var current = new System.Text.StringBuilder();
        int depth = 0;
        char quote = '\0';
        foreach (var c in text.Substring(2, text.Length - 3))
        {
            if (quote != '\0')
            {
                if (c == quote)
                    quote = '\0';
                else
                    current.Append(c);
                continue;
            }
            if (c == '"' || c == '\'')
                quote = c;
            else if (c == ',' && depth == 0)
            {
                items.Add(current.ToString().Trim());
                current.Clear();
            }
            else
            {
                if (c == '(')
                    depth++;
                else if (c == ')')
                    depth--;
                current.Append(c);
            }
        }
        var last = current.ToString().Trim();
        if (last.Length > 0 || items.Count > 0)
            items.Add(last);
        return items.ToArray();
    }

    public static bool operator ==(ComponentConfigurationValue a, string b) => a.Value == b;
    public static bool operator !=(ComponentConfigurationValue a, string b) => a.Value != b;

    public bool Equals(ComponentConfigurationValue other) => this.Value == other.Value;
    public override bool Equals(object obj) => obj is ComponentConfigurationValue v ? this.Equals(v) : obj is string s && this.Value == s;
    public override int GetHashCode() => this.Value?.GetHashCode() ?? 0;
    public override string ToString() => this.Value ?? string.Empty;
}
