// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>Marks a page, handler or method that opens without a valid license (e.g. the licensing pages).</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public sealed class LicenseNotRequiredAttribute : Attribute
{
}
