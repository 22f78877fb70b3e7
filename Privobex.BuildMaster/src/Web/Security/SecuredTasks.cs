namespace Privobex.BuildMaster.Web.Security;

/// <summary>The older pages' names for tasks, each the <see cref="SecuredTask"/> that grants the same thing.</summary>
public static class SecuredTasks
{
    public const SecuredTask Admin_ManageBasicConfig = SecuredTask.AdminConfiguration;
    public const SecuredTask Admin_SCMIT_Manage = SecuredTask.ManageProviders;
    public const SecuredTask Admin_ServerConfiguration = SecuredTask.ManageServerConfiguration;
    public const SecuredTask Application_Explore = SecuredTask.ApplicationView;
    public const SecuredTask Application_Manage = SecuredTask.ApplicationManage;
    public const SecuredTask Application_ManageRelease = SecuredTask.Release_Manage;
    public const SecuredTask Application_ViewRelease = SecuredTask.ReleaseView;
    public const SecuredTask Applications_Deployment_View = SecuredTask.ViewDeployments;
    public const SecuredTask Applications_ExecutionLogVisible = SecuredTask.ExecutionLogsView;
    public const SecuredTask Applications_View = SecuredTask.ApplicationView;
    public const SecuredTask BuildMaster_Builds_ConfigureSchedules = SecuredTask.Build_EditSchedules;
    public const SecuredTask BuildMaster_Gadgets_Build = SecuredTask.ManageBuildState;
    public const SecuredTask BuildMaster_Providers_SourceControl_View = SecuredTask.Admin_Providers;
    public const SecuredTask Builds_CreateBuild = SecuredTask.BuildsAdd;
    public const SecuredTask Builds_Dashboard_Manage = SecuredTask.ManageBuildState;
    public const SecuredTask Builds_View = SecuredTask.Builds_View;
    public const SecuredTask DeployConfigurationFile = SecuredTask.ConfigurationFiles_Deploy;
    public const SecuredTask Deployable_AddEdit = SecuredTask.ManageDeployables;
    public const SecuredTask Deployment_Groom = SecuredTask.Releases_ManageDeployment;
    public const SecuredTask Deployment_ManageWorkflows = SecuredTask.ManageWorkflows;
    public const SecuredTask EditConfigurationFiles = SecuredTask.ConfigurationFiles_Edit;
    public const SecuredTask ModifyConfigurationFiles = SecuredTask.ManageConfigurationFiles;
    public const SecuredTask Notifications_CreateNotifiers = SecuredTask.Notifiers_Create;
    public const SecuredTask Releases_Edit = SecuredTask.Releases_Manage;
    public const SecuredTask ViewConfigurationFile = SecuredTask.ConfigurationFiles_View;
}
