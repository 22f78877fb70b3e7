// Replacement for the maker's core library: only the members this product calls.
using System.Security.Cryptography;

namespace Privobex.ServiceMessaging;

/// <summary>A 256-bit key for service messages, written as 64 hex digits.</summary>
public sealed class EncryptionKey
{
    private readonly byte[] key;

    private EncryptionKey(byte[] key) => this.key = key;

    public byte[] GetBytes() => (byte[])this.key.Clone();

    public static EncryptionKey Generate()
    {
        var bytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(bytes);
        return new EncryptionKey(bytes);
    }

    public static EncryptionKey Parse(string s)
    {
        var bytes = AH.ParseHex(s ?? throw new ArgumentNullException(nameof(s)));
        if (bytes.Length != 32)
            throw new FormatException("An encryption key has 64 hex digits.");
        return new EncryptionKey(bytes);
    }

    public override string ToString() => BitConverter.ToString(this.key).Replace("-", string.Empty);
}
