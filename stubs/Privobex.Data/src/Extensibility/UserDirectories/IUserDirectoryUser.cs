// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

public interface IUserDirectoryUser : IUserDirectoryPrincipal, IEquatable<IUserDirectoryUser>
{
    string EmailAddress { get; }
}
