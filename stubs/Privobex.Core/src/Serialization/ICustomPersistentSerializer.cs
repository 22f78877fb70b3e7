// Replacement for the maker's core library: only the members this product calls.
using System.Xml.Linq;

namespace Privobex.Serialization;

/// <summary>Writes a value of a persisted property in its own form, and reads it back from its element.</summary>
public interface ICustomPersistentSerializer
{
    object Serialize(object instance);
    object Deserialize(XElement element);
}
