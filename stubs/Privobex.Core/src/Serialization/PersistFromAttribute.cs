// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>An older "TypeFullName,AssemblyName" under which persisted XML of this type may be stored.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class PersistFromAttribute : Attribute
{
    public PersistFromAttribute(string typeName) => this.TypeName = typeName;

    public string TypeName { get; }
}
