// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Credentials;

/// <summary>A component configured with the name of stored credentials (its editors offer those names).</summary>
public interface IHasCredentials
{
    string CredentialName { get; set; }
}
