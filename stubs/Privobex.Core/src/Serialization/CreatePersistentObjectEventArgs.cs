// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>Lets a handler give the instance for a persisted type name before the type is looked up.</summary>
public sealed class CreatePersistentObjectEventArgs : EventArgs
{
    public CreatePersistentObjectEventArgs(string typeName, string assemblyName)
    {
        this.TypeName = typeName;
        this.AssemblyName = assemblyName;
    }

    public string TypeName { get; }
    public string AssemblyName { get; }
    public object Instance { get; set; }
}
