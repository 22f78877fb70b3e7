// Replacement for the maker's security library: only the members this product calls.
using System.Security;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Security;

/// <summary>
/// The user the current request or operation runs as, and what that user may do. The product
/// tells it, once at start, how to find the current user and directory and how to make the task
/// checker; the checker is made once and kept until <see cref="InvalidateCache"/>.
/// </summary>
public sealed class UserContext
{
    private static readonly object syncLock = new();
    private static Func<IUserDirectoryUser> getCurrentUser;
    private static Func<ITaskChecker> createTaskChecker;
    private static Func<UserDirectory> getCurrentUserDirectory;
    private static ITaskChecker taskChecker;

    private UserContext(IUserDirectoryUser user) => this.UserInfo = user;

    /// <summary>The context of the current user, or null when the product has not said how to find one.</summary>
    public static UserContext Current
    {
        get
        {
            var get = getCurrentUser;
            return get == null ? null : new UserContext(get());
        }
    }

    public static void Initialize(Func<IUserDirectoryUser> getCurrentUser, Func<ITaskChecker> createTaskChecker, Func<UserDirectory> getCurrentUserDirectory = null)
    {
        UserContext.getCurrentUser = getCurrentUser ?? throw new ArgumentNullException(nameof(getCurrentUser));
        UserContext.createTaskChecker = createTaskChecker ?? throw new ArgumentNullException(nameof(createTaskChecker));
        UserContext.getCurrentUserDirectory = getCurrentUserDirectory;
        InvalidateCache();
    }
    /// <summary>Forgets the task checker, so privileges are read again on the next check.</summary>
    public static void InvalidateCache()
    {
        lock (syncLock)
            taskChecker = null;
    }

    /// <summary>The current user; the anonymous user when nobody is signed in.</summary>
    public IUserDirectoryUser UserInfo { get; }
    public bool IsAvailable => this.UserInfo != null;
    public UserDirectory CurrentUserDirectory => getCurrentUserDirectory?.Invoke();

    public bool CanPerformTask(ref ScopedTask scopedTask) => this.UserInfo != null && GetTaskChecker().FindPrivilege(this.UserInfo, in scopedTask) > 0;
    public bool CanPerformTask(ScopedTask scopedTask) => this.CanPerformTask(ref scopedTask);
    public bool CanPerformAnyTask() => this.UserInfo != null && GetTaskChecker().CanPerformAnyTask(this.UserInfo);

    /// <summary>Throws <see cref="SecurityException"/> unless the user may perform the task.</summary>
    public void ValidatePrivileges(ref ScopedTask scopedTask)
    {
        if (!this.CanPerformTask(ref scopedTask))
            throw new SecurityException($"{this.UserInfo?.Name ?? "Nobody"} may not perform {scopedTask}.");
    }
    public void ValidatePrivileges(ScopedTask scopedTask) => this.ValidatePrivileges(ref scopedTask);
    public void ValidatePrivileges(BuildMasterSecuredTask task, int? applicationId = null, int? environmentId = null, int? applicationGroupId = null)
    {
        var scopedTask = new ScopedTask(task, applicationId, applicationGroupId, environmentId);
        this.ValidatePrivileges(ref scopedTask);
    }

    private static ITaskChecker GetTaskChecker()
    {
        lock (syncLock)
            return taskChecker ??= (createTaskChecker ?? throw new InvalidOperationException("The user context has not been initialized."))();
    }
}
