/*
 * Base for server-role pages that reads ServerRoleId from the query string and loads that role and
 * its environment links from the database. The two Lazy fields put off each query until ServerRole
 * or EnvironmentIds is first read, so ServerRoleId must be bound before then. After that, each
 * result is cached for the page instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles
{
    internal abstract class ServerRolePageBase : BuildMasterSimplePage
    {
        private readonly Lazy<ServerRoles_Extended> getServerRole;
        private readonly Lazy<IList<ServerRolesEnvironments_Merged>> getServerRoleEnvironments;

        public ServerRolePageBase()
        {
            this.getServerRole = new Lazy<ServerRoles_Extended>(this.GetServerRole);
            this.getServerRoleEnvironments = new Lazy<IList<ServerRolesEnvironments_Merged>>(this.GetServerRoleEnvironments);
        }

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int ServerRoleId { get; set; }
        public ServerRoles_Extended ServerRole => this.getServerRole.Value;
        /// <summary>
        /// Each read re-projects the cached list, so later reads run no further query.
        /// </summary>
        public IEnumerable<int> EnvironmentIds => this.getServerRoleEnvironments.Value.Select(e => e.Environment_Id);

        private ServerRoles_Extended GetServerRole() => DB.ServerRoles_GetServerRole(this.ServerRoleId);
        private IList<ServerRolesEnvironments_Merged> GetServerRoleEnvironments() => DB.ServerRoles_GetServerRolesEnvironments(null, this.ServerRoleId);
    }
}
