// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Credentials;

/// <summary>The products a set of product credentials may be used with.</summary>
[Flags]
public enum AuthorizedPrivobexProducts
{
    None = 0,
    BuildMaster = 1,
    ProGet = 2,
    Otter = 4
}
