// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Serialization;

/// <summary>
/// A persisted type that wants the values of its XML that were not read into a property (no
/// persistent property has the name, or the value does not fit the property), e.g. to convert an
/// older form.
/// </summary>
public interface IMissingPersistentPropertyHandler
{
    /// <summary>Called after reading, with each such name and its text (an attribute's value, or an element's XML).</summary>
    void OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties);
}
