// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>Marks a property or field that <see cref="SlimBinaryFormatter"/> writes and reads.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public sealed class SlimSerializableAttribute : Attribute
{
}
