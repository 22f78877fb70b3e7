using System.Reflection;

namespace Privobex.BuildMaster.Extensibility;

public static partial class ExtensionsManager
{
    /// <summary>
    /// The component types that carry the properties attribute: those of the loaded extensions, then
    /// those beside the attribute in its own assembly (the built-in ones of the older model).
    /// </summary>
    public static IEnumerable<ExtensionComponent<TProperties>> GetComponentsByProperties<TProperties>() where TProperties : ExtensionPropertiesAttribute
    {
        return GetAllComponents().Select(c => c.ComponentType)
            .Concat(GetLoadableTypes(typeof(TProperties).Assembly))
            .Where(t => t.IsClass && !t.IsAbstract)
            .Distinct()
            .Select(t => (type: t, properties: t.GetCustomAttribute<TProperties>()))
            .Where(c => c.properties != null)
            .Select(c => new ExtensionComponent<TProperties>(c.type, c.properties))
            .ToList();
    }

    private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
    }
}
