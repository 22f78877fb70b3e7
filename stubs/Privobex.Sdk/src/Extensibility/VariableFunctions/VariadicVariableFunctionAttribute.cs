// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableFunctions;

/// <summary>Marks a variable function that takes any number of arguments after its named parameters.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class VariadicVariableFunctionAttribute : Attribute
{
}
