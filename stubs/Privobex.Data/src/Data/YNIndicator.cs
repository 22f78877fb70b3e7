// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>
/// A yes/no flag stored by the database as the code "Y" or "N" (char(1)) or as a boolean.
/// Converts to and from <see cref="bool"/> and from the codes "Y" and "N"; in JSON it is a Boolean; sorts No before Yes.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(YNIndicatorJsonConverter))]
public readonly struct YNIndicator : IEquatable<YNIndicator>, IComparable<YNIndicator>
{
    public static readonly YNIndicator Yes = new(true);
    public static readonly YNIndicator No = new(false);
    public static readonly YNIndicator True = Yes;
    public static readonly YNIndicator False = No;

    private readonly bool value;

    public YNIndicator(bool value) => this.value = value;

    /// <summary>Parses "Y" or "N" (case-insensitive, surrounding blanks ignored); anything else gives null.</summary>
    public static YNIndicator? TryParse(string s)
    {
        var t = s?.Trim();
        if (string.Equals(t, "Y", StringComparison.OrdinalIgnoreCase))
            return Yes;
        if (string.Equals(t, "N", StringComparison.OrdinalIgnoreCase))
            return No;
        return null;
    }
    /// <summary>Parses "Y" or "N"; throws <see cref="FormatException"/> for anything else.</summary>
    public static YNIndicator Parse(string s) => TryParse(s) ?? throw new FormatException($"\"{s}\" is not Y or N.");

    public bool Equals(YNIndicator other) => this.value == other.value;
    public override bool Equals(object obj) => obj switch
    {
        YNIndicator y => this.Equals(y),
        bool b => this.value == b,
        string s => TryParse(s) is YNIndicator p && this.Equals(p),
        char c => TryParse(c.ToString()) is YNIndicator p && this.Equals(p),
        _ => false
    };
    public int CompareTo(YNIndicator other) => this.value.CompareTo(other.value);
    public override int GetHashCode() => this.value ? 1 : 0;
    public override string ToString() => this.value ? "Y" : "N";

    public static implicit operator YNIndicator(bool value) => new(value);
    public static implicit operator bool(YNIndicator value) => value.value;
    public static explicit operator YNIndicator(string value) => Parse(value);
    public static explicit operator string(YNIndicator value) => value.ToString();
    public static explicit operator char(YNIndicator value) => value.value ? 'Y' : 'N';

    public static bool operator ==(YNIndicator a, YNIndicator b) => a.Equals(b);
    public static bool operator !=(YNIndicator a, YNIndicator b) => !a.Equals(b);
    public static bool operator ==(YNIndicator a, string b) => a.Equals(b);
    public static bool operator !=(YNIndicator a, string b) => !a.Equals(b);
}

internal sealed class YNIndicatorJsonConverter : Newtonsoft.Json.JsonConverter<YNIndicator>
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, YNIndicator value, Newtonsoft.Json.JsonSerializer serializer) => writer.WriteValue((bool)value);
    public override YNIndicator ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, YNIndicator existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
        => reader.Value is string s ? YNIndicator.Parse(s) : (YNIndicator)Convert.ToBoolean(reader.Value);
}
