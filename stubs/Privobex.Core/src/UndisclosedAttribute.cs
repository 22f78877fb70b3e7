// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

/// <summary>Marks a member or type that documentation and editors leave out.</summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class UndisclosedAttribute : Attribute
{
}
