// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

public enum PersistenceEncryptionMode
{
    None,
    /// <summary>AES (Rijndael with a 128-bit block) with the key given to <see cref="Persistence.SetEncryptionMode"/>.</summary>
    Rijndael
}
