// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>Marks a property that <see cref="Persistence"/> writes to and reads from persisted-object XML.</summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class PersistentAttribute : Attribute
{
    /// <summary>The value is stored encrypted when <see cref="Persistence.SetEncryptionMode"/> has set a key.</summary>
    public bool Encrypted { get; set; }
}
