// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A user of a user directory.</summary>
public interface IUserDirectoryUser : IUserDirectoryPrincipal
{
    string EmailAddress { get; }
    bool IsMemberOfGroup(string groupName);
}
