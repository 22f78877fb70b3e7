// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Git;

/// <summary>A 20-byte git object id (SHA-1).</summary>
public readonly struct GitObjectId : IEquatable<GitObjectId>
{
    private readonly byte[] bytes;

    public GitObjectId(byte[] bytes)
    {
        if (bytes == null || bytes.Length != 20)
            throw new ArgumentException("A git object id is 20 bytes.", nameof(bytes));
        this.bytes = (byte[])bytes.Clone();
    }
    public GitObjectId(string hex)
    {
        if (hex == null || hex.Length != 40)
            throw new FormatException("A git object id is 40 hex digits.");
        var data = new byte[20];
        for (int i = 0; i < 20; i++)
            data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        this.bytes = data;
    }

    public byte[] ToArray() => (byte[])(this.bytes ?? new byte[20]).Clone();

    public override string ToString() => this.ToString(null);
    /// <summary>"s" gives the short (7 digit) form.</summary>
    public string ToString(string format)
    {
        var hex = string.Concat((this.bytes ?? new byte[20]).Select(b => b.ToString("x2")));
        return format == "s" ? hex.Substring(0, 7) : hex;
    }

    public bool Equals(GitObjectId other) => (this.bytes ?? new byte[20]).SequenceEqual(other.bytes ?? new byte[20]);
    public override bool Equals(object obj) => obj is GitObjectId other && this.Equals(other);
    public override int GetHashCode() => this.bytes == null ? 0 : BitConverter.ToInt32(this.bytes, 0);
    public static bool operator ==(GitObjectId a, GitObjectId b) => a.Equals(b);
    public static bool operator !=(GitObjectId a, GitObjectId b) => !a.Equals(b);
}
