// Replacement for the maker's security library: only the members this product calls.
namespace Privobex.Security;

/// <summary>The task a user must be able to perform to use the page, handler or method it marks.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public sealed class SecuredTaskRequiredAttribute(BuildMasterSecuredTask task) : Attribute
{
    public BuildMasterSecuredTask Task { get; } = task;
}
