// Replacement for the maker's user directory library: only the members this product calls.
using Privobex.Security;

namespace Privobex.Extensibility.UserDirectories;

/// <summary>Decides what a user may do (the product implements it over its privilege tables).</summary>
public interface ITaskChecker
{
    /// <summary>The privilege that decides the task for the user: positive grants, negative denies, 0 when none applies.</summary>
    int FindPrivilege(IUserDirectoryUser user, in ScopedTask scopedTask);
    bool CanPerformAnyTask(IUserDirectoryUser user);
}
