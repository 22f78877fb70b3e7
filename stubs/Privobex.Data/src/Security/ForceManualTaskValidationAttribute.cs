// Replacement for the maker's security library: only the members this product calls.
namespace Privobex.Security;

/// <summary>Marks a method that checks its own privileges, so the request pipeline does not check the type's task for it.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public sealed class ForceManualTaskValidationAttribute : Attribute
{
}
