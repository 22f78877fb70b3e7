// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Marks an operation property whose value the operation sets and a plan reads back into a variable.</summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class OutputAttribute : Attribute
{
}
