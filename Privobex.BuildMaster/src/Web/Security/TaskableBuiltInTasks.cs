namespace Privobex.BuildMaster.Web.Security;

/// <summary>The older pages' names for the tasks of the executable extensions (providers), each the <see cref="SecuredTask"/> that grants the same thing.</summary>
public static class TaskableBuiltInTasks
{
    public const SecuredTask ManageExecutableExtensions = SecuredTask.ManageProviders;
}
