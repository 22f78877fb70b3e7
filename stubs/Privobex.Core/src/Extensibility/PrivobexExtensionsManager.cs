// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Finds types that may live in loaded extension assemblies.</summary>
public static class PrivobexExtensionsManager
{
    /// <summary>
    /// Resolves "Full.Type.Name,AssemblyName": first through the runtime's loader, then by the full
    /// name among the assemblies already loaded (extensions are loaded into the process).
    /// </summary>
    public static Type GetPossiblyExtensibleType(string typeName)
    {
        if (string.IsNullOrEmpty(typeName))
            throw new ArgumentNullException(nameof(typeName));

        var type = Type.GetType(typeName, false);
        if (type != null)
            return type;

        var fullName = typeName.Split(',')[0].Trim();
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = assembly.GetType(fullName, false);
            if (type != null)
                return type;
        }

        throw new TypeLoadException("Type " + typeName + " could not be found.");
    }
}
