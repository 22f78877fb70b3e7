namespace Privobex.BuildMaster.Web.Security;

/// <summary>The older pages' names for built-in tasks, each the <see cref="SecuredTask"/> that grants the same thing.</summary>
public static class BuiltInTasks
{
    public const SecuredTask ManageTopMenu = SecuredTask.ApplicationManage;
    public const SecuredTask ViewChangeScriptHistory = SecuredTask.ChangeScriptsExecutionsView;
    public const SecuredTask ViewChangeScripts = SecuredTask.ViewDatabaseChangeScripts;
    public const SecuredTask ViewReleases = SecuredTask.Releases_View;
}
