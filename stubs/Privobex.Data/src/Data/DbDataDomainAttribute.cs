// Replacement for the maker's data library: only the members this product calls.
namespace Privobex.Data;

/// <summary>Marks a class that lists the codes a database column may hold.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class DbDataDomainAttribute : Attribute
{
}
