// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>The property receives its plan text as written: variables in it are not expanded.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DisableVariableExpansionAttribute : Attribute
{
}
