// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A user or group of a user directory.</summary>
public interface IUserDirectoryPrincipal
{
    string Name { get; }
    string DisplayName { get; }
}
