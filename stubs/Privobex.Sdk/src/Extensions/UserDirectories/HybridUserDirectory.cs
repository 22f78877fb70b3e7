// Replacement for the maker's SDK library: only the members this product calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;

namespace Privobex.Extensions.UserDirectories;

/// <summary>
/// A directory made of other directories (by id), asked in the order given: the first that knows a
/// user or group answers; searches list the principals of all of them.
/// </summary>
[DisplayName("Hybrid Directory")]
[Description("Combines several user directories.")]
public sealed class HybridUserDirectory : UserDirectory
{
    /// <summary>The host's way to load a stored directory by its id.</summary>
    public static Func<int, UserDirectory> DirectoryResolver { get; set; }

    [Persistent]
    public int[] DirectoryIDs { get; set; } = [];

    private IEnumerable<UserDirectory> Directories
    {
        get
        {
            var resolve = DirectoryResolver ?? throw new InvalidOperationException("No user directory resolver is set for the hybrid directory.");
            return (this.DirectoryIDs ?? []).Select(resolve).Where(d => d != null && d != this);
        }
    }

    public override async Task<IUserDirectoryUser> TryGetUserAsync(string userName, CancellationToken cancellationToken = default)
    {
        foreach (var d in this.Directories)
        {
            var user = await d.TryGetUserAsync(userName, cancellationToken).ConfigureAwait(false);
            if (user != null)
                return user;
        }
        return null;
    }

    public override async Task<IUserDirectoryGroup> TryGetGroupAsync(string groupName, CancellationToken cancellationToken = default)
    {
        foreach (var d in this.Directories)
        {
            var group = await d.TryGetGroupAsync(groupName, cancellationToken).ConfigureAwait(false);
            if (group != null)
                return group;
        }
        return null;
    }

    public override async Task<IUserDirectoryUser> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken = default)
    {
        foreach (var d in this.Directories)
        {
            var user = await d.TryGetAndValidateUserAsync(userName, password, cancellationToken).ConfigureAwait(false);
            if (user != null)
                return user;
        }
        return null;
    }

    public override IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.ConcatAsync(d => d.FindUsersAsync(searchTerm, cancellationToken), cancellationToken);

    public override IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.ConcatAsync(d => d.FindGroupsAsync(searchTerm, cancellationToken), cancellationToken);

    public override IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.ConcatAsync(d => d.FindPrincipalsAsync(searchTerm, cancellationToken), cancellationToken);

    public override IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken = default)
        => this.ConcatAsync(d => d.GetGroupMembersAsync(groupName, cancellationToken), cancellationToken);

    private async IAsyncEnumerable<T> ConcatAsync<T>(Func<UserDirectory, IAsyncEnumerable<T>> each, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var d in this.Directories)
        {
            await foreach (var item in each(d).WithCancellation(cancellationToken).ConfigureAwait(false))
                yield return item;
        }
    }
}
