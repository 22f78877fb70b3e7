// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A user of a user directory.</summary>
public interface IUserDirectoryUser : IUserDirectoryPrincipal, IEquatable<IUserDirectoryUser>
{
    string EmailAddress { get; }
    bool IsMemberOfGroup(string groupName);
}
