// Replacement for the maker's security library: only the members this product calls.
namespace Privobex.Security;

/// <summary>The tasks of the maker's package server; this product secures none of them.</summary>
public enum ProGetSecuredTask
{
}
