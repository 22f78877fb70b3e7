// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>A configured property value as written (unexpanded); null when the property is not set.</summary>
public readonly struct ComponentConfigurationValue : IEquatable<ComponentConfigurationValue>
{
    public ComponentConfigurationValue(string value) => this.Value = value;

    public string Value { get; }
    public bool HasValue => this.Value != null;

    public static implicit operator string(ComponentConfigurationValue value) => value.Value;

    public static bool operator ==(ComponentConfigurationValue a, string b) => a.Value == b;
    public static bool operator !=(ComponentConfigurationValue a, string b) => a.Value != b;

    public bool Equals(ComponentConfigurationValue other) => this.Value == other.Value;
    public override bool Equals(object obj) => obj is ComponentConfigurationValue v ? this.Equals(v) : obj is string s && this.Value == s;
    public override int GetHashCode() => this.Value?.GetHashCode() ?? 0;
    public override string ToString() => this.Value ?? string.Empty;
}
