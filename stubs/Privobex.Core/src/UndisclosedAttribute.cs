// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex;

/// <summary>Marks a member or type as hidden from documentation and user interfaces.</summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class UndisclosedAttribute : Attribute
{
}
