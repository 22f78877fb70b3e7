/*
 * Task checker for the free edition. Every user other than UserDirectory.AnonymousUser, including
 * a null user, can perform any task and gets privilege 1000 for each one. The anonymous user gets
 * 1000 for five listed tasks and otherwise falls back to a standard TaskChecker.
 */
using Privobex.Security;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.Security;

internal sealed class FreeEditionTaskChecker : ITaskChecker
{
    private TaskChecker realTaskChecker;
    public FreeEditionTaskChecker()
    {
        realTaskChecker = new TaskChecker();
    }
    public bool CanPerformAnyTask(IUserDirectoryUser? user)
    {
        // The interface-typed == compares by reference, so only that exact AnonymousUser instance
        // is passed to the real checker.
        return user != UserDirectory.AnonymousUser || realTaskChecker.CanPerformAnyTask(user);
    }
    public int FindPrivilege(IUserDirectoryUser? user, in ScopedTask scopedTask)
    {
        if (user == UserDirectory.AnonymousUser)
        {
            // The task number is read as a BuildMasterSecuredTask so it can be matched against the
            // tasks anonymous users always get.
            var task = (Privobex.Security.BuildMasterSecuredTask)scopedTask.Task;
            switch (task)
            {
                case Privobex.Security.BuildMasterSecuredTask.ManageApplicationGroup:
                case Privobex.Security.BuildMasterSecuredTask.ManageEnvironment:
                case Privobex.Security.BuildMasterSecuredTask.ManageServer:
                case Privobex.Security.BuildMasterSecuredTask.ViewReleaseActivity:
                case Privobex.Security.BuildMasterSecuredTask.ViewApplication:
                    return 1000;
            }

            return this.realTaskChecker.FindPrivilege(user, in scopedTask);
        }
        return 1000;
    }
    int ITaskChecker.FindPrivilege(IUserDirectoryUser? user, in ScopedTask scopedTask) => this.FindPrivilege(user, in scopedTask);
}
