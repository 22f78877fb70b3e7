// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Configurations;

/// <summary>Marks a property that identifies the configuration item it belongs to (a key, as opposed to a setting).</summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class ConfigurationKeyAttribute : Attribute
{
}
