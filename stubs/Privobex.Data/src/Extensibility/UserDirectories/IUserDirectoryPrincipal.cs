// Replacement for the maker's user directory library: only the members this product calls.
namespace Privobex.Extensibility.UserDirectories;

/// <summary>A user or group of a user directory.</summary>
public interface IUserDirectoryPrincipal : IEquatable<IUserDirectoryPrincipal>
{
    /// <summary>The name privileges are granted to.</summary>
    string Name { get; }
    string DisplayName { get; }
    ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default);
}
