// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>The configured (unexpanded) property values of a component, read by name.</summary>
public interface IComponentConfiguration
{
    /// <summary>The value of the named property (by property name or script alias); null when not set.</summary>
    ComponentConfigurationValue this[string propertyName] { get; }
    /// <summary>Where the component is being edited (for example the product's editor context); may be null.</summary>
    object EditorContext { get; }
}
