namespace Privobex.BuildMaster.Web.Security;

/// <summary>The older pages' names for tasks, each the <see cref="SecuredTask"/> that grants the same thing.</summary>
public static class BuildMasterTasks
{
    public const SecuredTask AddEditDeleteChangeControls = SecuredTask.ChangeControlCreate;
    public const SecuredTask DeleteEnvironments = SecuredTask.Environments_Manage;
    public const SecuredTask ManageAgents = SecuredTask.ManageAgents;
    public const SecuredTask ViewChangeControls = SecuredTask.ChangeControlView;
}
