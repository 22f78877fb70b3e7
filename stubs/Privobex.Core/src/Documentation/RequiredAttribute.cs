// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>Marks a property that must have a value.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class RequiredAttribute : Attribute
{
}
