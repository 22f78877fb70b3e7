/*
 * Runs privilege checks and reads user state for the current request through UserContext.Current.
 * With no current context, validation does nothing and every check returns false. SecuredTask
 * overloads cast to BuildMasterSecuredTask of the same value and use the same paths. SetUser
 * stores the user in the request items, and InvalidateCache clears the caches held by WebSecurity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;

namespace Privobex.BuildMaster.Web.Security;

public static partial class WebUserContext
{
    /// <summary>
    /// Anonymous means the context user equals UserDirectory.AnonymousUser; with no context that is
    /// a comparison of null against it.
    /// </summary>
    public static bool IsAnonymous => object.Equals(UserContext.Current?.UserInfo, UserDirectory.AnonymousUser);
    public static bool IsAvailable => UserContext.Current?.IsAvailable ?? false;
    public static IUserDirectoryUser UserInfo => UserContext.Current?.UserInfo;
    /// <summary>The directory users sign in with (the configured one), where principals are looked up by name.</summary>
    public static UserDirectory CurrentUserDirectory => Factory.CreateUserDirectory(BuildMasterConfig.Web.UserDirectoryId);

    /// <summary>
    /// With no user context this returns without throwing; otherwise the context's
    /// ValidatePrivileges decides, passed the task by ref.
    /// </summary>
    public static void ValidatePrivileges(BuildMasterSecuredTask task, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null, int? serverId = null)
    {
        var ctx = UserContext.Current;
        if (ctx == null)
            return;

        var subject = new ScopedTask(task, applicationId, applicationGroupId, environmentId);
        ctx.ValidatePrivileges(ref subject);
    }
    public static void ValidatePrivileges(ScopedTask scopedTask)
    {
        UserContext.Current?.ValidatePrivileges(ref scopedTask);
    }
    public static bool CanPerformTask(ScopedTask scopedTask)
    {
        // A missing context counts as no permission.
        return UserContext.Current?.CanPerformTask(ref scopedTask) ?? false;
    }
    /// <summary>
    /// The check for one application; the global id checks no application.
    /// </summary>
    public static bool CanPerformTask(BuildMasterSecuredTask task, ApplicationId application) => CanPerformTask(task, applicationId: application.IsGlobal ? null : application.Id);
    public static bool CanPerformTask(BuildMasterSecuredTask task, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null, int? serverId = null)
    {
        var ctx = UserContext.Current;
        if (ctx == null)
            return false;

        return ctx.CanPerformTask(task, applicationGroupId, applicationId, environmentId);
    }
    /// <summary>
    /// Each task is checked with no application, group or environment scope.
    /// </summary>
    public static bool[] CanPerformTasks(params BuildMasterSecuredTask[] tasks)
    {
        return CanPerformTasks(tasks.Select(t => new ScopedTask(t, null, null, null)));
    }
    public static bool[] CanPerformTasks(IEnumerable<ScopedTask> scopedTasks)
    {
        // The result is index-aligned with the input: element i is the answer for the i-th scoped
        // task.
        return scopedTasks.Select(s => (scopedTask: s, canPerform: CanPerformTask(s))).Select(a => a.canPerform).ToArray();
    }

    // The web-side task names (SecuredTask) are Task_Ids of the same tasks: each is checked as
    // the BuildMasterSecuredTask of the same value.
    public static void ValidatePrivileges(SecuredTask task, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null, int? serverId = null)
        => ValidatePrivileges((BuildMasterSecuredTask)task, applicationGroupId, applicationId, environmentId, serverId);
    public static bool CanPerformTask(SecuredTask task, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null, int? serverId = null)
        => CanPerformTask((BuildMasterSecuredTask)task, applicationGroupId, applicationId, environmentId, serverId);
    public static bool[] CanPerformTasks(params SecuredTask[] tasks)
        => CanPerformTasks(tasks.Select(t => new ScopedTask((BuildMasterSecuredTask)t, null, null, null)));

    /// <summary>
    /// Needs a current HttpContext; a null user throws ArgumentNullException before anything is
    /// stored under "BuildMasterUserInfo".
    /// </summary>
    public static void SetUser(IUserDirectoryUser user)
    {
        var httpCtx = AhHttpContext.Current ?? throw new InvalidOperationException("Setting the WebUserContext user requires an HttpContext.");
        httpCtx.Items["BuildMasterUserInfo"] = user ?? throw new ArgumentNullException(nameof(user));
    }

    public static void InvalidateCache() => WebSecurity.ClearCache();
    /// <summary>
    /// False with no context; otherwise true when the user can perform at least one task.
    /// </summary>
    public static bool HasPrivileges() => UserContext.Current?.CanPerformAnyTask() ?? false;
}
