using Privobex.BuildMaster.Data;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.Security
{
    /// <summary>
    /// Extension methods that check scoped task privileges for a user context.
    /// </summary>
    public static class UserContextExtensions
    {
        /// <summary>
        /// Checks if granted privilege to perform this task.
        /// </summary>
        public static bool CanPerformTask(this UserContext context, BuildMasterSecuredTask securedTask, int? applicationGroupId = null, int? applicationId = null, int? environmentId = null, int? serverId = null)
        {
            // With a server, the task must be allowed in every environment that server belongs to.
            // A server in no environments is checked as if no server were given.
            if (serverId.HasValue)
            {
                var server = DB.Servers_GetServer(serverId.Value);
                var checkedAny = false;
                foreach (var env in server.Environments_Extended)
                {
                    checkedAny = true;
                    var scope = new ScopedTask(securedTask, applicationId, applicationGroupId, env.Environment_Id);
                    if (!context.CanPerformTask(ref scope))
                    {
                        return false;
                    }
                }

                if (!checkedAny)
                {
                    var scope = new ScopedTask(securedTask, applicationId, applicationGroupId, environmentId);
                    return context.CanPerformTask(ref scope);
                }

                return true;
            }
            else
            {
                // Without a server, the given environment, which may be null, scopes the check
                // directly.
                var scope = new ScopedTask(securedTask, applicationId, applicationGroupId, environmentId);
                return context.CanPerformTask(ref scope);
            }
        }

        /// <summary>
        /// Throws unless the user may perform the web-side task, checked as the
        /// <see cref="BuildMasterSecuredTask"/> of the same Task_Id.
        /// </summary>
        public static void ValidatePrivileges(this UserContext context, SecuredTask task, int? applicationId = null, int? environmentId = null, int? applicationGroupId = null)
        {
            context.ValidatePrivileges((BuildMasterSecuredTask)task, applicationId, environmentId, applicationGroupId);
        }
    }
}
