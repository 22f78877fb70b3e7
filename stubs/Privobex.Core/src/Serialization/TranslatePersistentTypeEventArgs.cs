// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>Lets a handler change the type name and assembly name a type is written under.</summary>
public sealed class TranslatePersistentTypeEventArgs : EventArgs
{
    public TranslatePersistentTypeEventArgs(Type originalType, string typeName, string assemblyName)
    {
        this.OriginalType = originalType;
        this.TypeName = typeName;
        this.AssemblyName = assemblyName;
    }

    public Type OriginalType { get; }
    public string TypeName { get; set; }
    public string AssemblyName { get; set; }
}
