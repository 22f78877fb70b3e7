// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.UPack.Net;

/// <summary>Bytes written as lowercase hex digits (e.g. a SHA1 hash).</summary>
[Serializable]
public readonly struct HexString : IEquatable<HexString>
{
    private readonly byte[] bytes;

    public HexString(byte[] bytes) => this.bytes = (byte[])(bytes ?? throw new ArgumentNullException(nameof(bytes))).Clone();

    public static HexString Parse(string s) => new(AH.ParseHex(s ?? throw new ArgumentNullException(nameof(s))));

    public byte[] ToByteArray() => (byte[])(this.bytes ?? []).Clone();

    public override string ToString() => this.bytes == null ? string.Empty : BitConverter.ToString(this.bytes).Replace("-", string.Empty).ToLowerInvariant();

    public bool Equals(HexString other) => AH.Equals(this.bytes ?? [], other.bytes ?? []);
    public override bool Equals(object obj) => obj is HexString h && this.Equals(h);
    public override int GetHashCode() => AH.GetHashCode(this.bytes);

    public static bool operator ==(HexString a, HexString b) => a.Equals(b);
    public static bool operator !=(HexString a, HexString b) => !a.Equals(b);
}
