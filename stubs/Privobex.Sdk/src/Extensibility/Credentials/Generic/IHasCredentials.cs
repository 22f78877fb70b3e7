// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Credentials;

/// <summary>
/// A component whose stored credentials are of type <typeparamref name="TCredentials"/>; editors read the type
/// argument to list only credentials of that type. (Kept in Generic/ beside the non-generic IHasCredentials.cs.)
/// </summary>
public interface IHasCredentials<TCredentials> : IHasCredentials where TCredentials : SecureCredentials
{
}
