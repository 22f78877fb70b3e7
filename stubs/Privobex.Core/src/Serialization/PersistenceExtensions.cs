// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

public static class PersistenceExtensions
{
    /// <summary>The instance's persisted properties as persisted-object XML.</summary>
    public static string SerializeToPersistedObjectXml(this object instance) => Persistence.SerializeToPersistedObjectXml(instance);

    /// <summary>The instance that persisted-object XML holds.</summary>
    public static object DeserializeFromPersistedObjectXml(this string xml) => Persistence.DeserializeFromPersistedObjectXml(xml);

    /// <summary>
    /// Reads persisted-object XML into an instance of <typeparamref name="T"/>; false (and default)
    /// when the text is empty, not such XML, or of another type.
    /// </summary>
    public static bool TryDeserializeFromPersistedObjectXml<T>(this string xml, out T instance, bool rewriteRawXml = true)
    {
        if (!string.IsNullOrWhiteSpace(xml) && Persistence.TryDeserializeFromPersistedObjectXml(xml, out instance))
            return true;

        instance = default;
        return false;
    }
}
