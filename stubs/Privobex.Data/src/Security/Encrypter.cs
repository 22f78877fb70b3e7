// Replacement for the maker's Privobex.Security library: only the members this product calls.
using Privobex.Serialization;

namespace Privobex.Security;

/// <summary>The key that persisted secrets (credentials, secure resources) are encrypted with.</summary>
public sealed class Encrypter
{
    private static Encrypter defaultEncrypter;

    /// <param name="iv">The initialization vector; null lets each value carry its own.</param>
    /// <param name="key">The AES key: 16, 24 or 32 bytes.</param>
    public Encrypter(byte[] iv, byte[] key)
    {
        if (key == null || (key.Length != 16 && key.Length != 24 && key.Length != 32))
            throw new ArgumentException("The key must be 16, 24 or 32 bytes long.", nameof(key));
        this.IV = iv;
        this.Key = key;
    }

    public byte[] IV { get; }
    public byte[] Key { get; }

    /// <summary>The encrypter persisted objects use; setting it turns on encryption with its key.</summary>
    public static Encrypter Default
    {
        get => defaultEncrypter;
        set
        {
            defaultEncrypter = value;
            if (value == null)
                Persistence.SetEncryptionMode(PersistenceEncryptionMode.None, null);
            else
                Persistence.SetEncryptionMode(PersistenceEncryptionMode.Rijndael, value.Key);
        }
    }
}
