using Privobex.BuildMaster.Web.Security;
using Privobex.Security;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        public static partial class Variables
        {
            /// <summary>
            /// Whether the current user may manage variables at the context's scope: an application or
            /// application group scope alone needs the application task, an environment, server role or
            /// server scope alone the infrastructure task, and any other scope the global task.
            /// </summary>
            public static bool UserCanManage(IBuildMasterContext context)
            {
                var task = ManageTask(context.ApplicationGroupId, context.ApplicationId, context.EnvironmentId, context.ServerRoleId, context.ServerId);
                return WebUserContext.CanPerformTask(task, context.ApplicationGroupId, context.ApplicationId, context.EnvironmentId, context.ServerId);
            }

            /// <summary>Throws unless the current user may manage variables at the context's scope.</summary>
            public static void ValidateManagePermissions(IBuildMasterContext context)
            {
                var task = ManageTask(context.ApplicationGroupId, context.ApplicationId, context.EnvironmentId, context.ServerRoleId, context.ServerId);
                WebUserContext.ValidatePrivileges(task, context.ApplicationGroupId, context.ApplicationId, context.EnvironmentId, context.ServerId);
            }

            /// <summary>Throws unless the current user may manage variables at the stored variable's scope.</summary>
            public static void ValidateManagePermissions(Data.Tables.Variables variable)
            {
                var task = ManageTask(variable.ApplicationGroup_Id, variable.Application_Id ?? variable.Deployable_Id, variable.Environment_Id, variable.ServerRole_Id, variable.Server_Id);
                WebUserContext.ValidatePrivileges(task, variable.ApplicationGroup_Id, variable.Application_Id, variable.Environment_Id, variable.Server_Id);
            }

            private static BuildMasterSecuredTask ManageTask(int? applicationGroupId, int? applicationId, int? environmentId, int? serverRoleId, int? serverId)
            {
                bool application = applicationGroupId != null || applicationId != null;
                bool infrastructure = environmentId != null || serverRoleId != null || serverId != null;
                if (application && !infrastructure)
                    return BuildMasterSecuredTask.Variables_ManageApplication;
                if (infrastructure && !application)
                    return BuildMasterSecuredTask.Variables_ManageInfrastructure;
                return BuildMasterSecuredTask.Variables_ManageGlobal;
            }
        }
    }
}
