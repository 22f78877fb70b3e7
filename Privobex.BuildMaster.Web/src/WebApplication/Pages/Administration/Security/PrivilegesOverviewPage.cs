/*
 * Builds the privileges administration page for one user directory. That directory is the
 * ProviderId query argument, or the configured user directory when the argument is absent. The
 * page renders a breadcrumb banner and a Knockout container. The container's client entry point
 * receives the directory's initial privilege data, the directory list, and data URLs for reloading
 * and deleting. GetData joins privileges to roles and their tasks, and groups the scopes under
 * each principal and role label. DeletePrivilege removes one privilege and returns that same data
 * shape, so the client can redraw from the reply.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [PageTitle("Manage Privileges")]
    [CanonicalUrl("/administration/security/privileges")]
    [SecuredTaskRequired(SecuredTask.Admin_Manage_Users_And_Roles)]
    internal sealed class PrivilegesOverviewPage : BuildMasterPage
    {
        /// <summary>
        /// When this is null, each directory lookup below falls back to
        /// CoreExConfig.UserDirectoryId.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ProviderId { get; set; }

        /// <summary>
        /// "new" hides the base BuildUrl, so callers must name this page type to get this overload.
        /// </summary>
        public static new string BuildUrl(int? providerId = null)
        {
            return BuildBaseUrl<PrivilegesOverviewPage>(Arg("ProviderId", providerId));
        }

        protected override void CreateChildControls()
        {
            // The directories are fetched once and projected, ordered by name, into the
            // userDirectories list that the client receives.
            var dirs = DB.UserDirectories_GetDirectories();

            // The initial data is embedded in the container's arguments, so the first render needs
            // no AJAX call. Later reloads go through pageDataMethod, which takes a directory id.
            // Deletes go through deletePrivilegeMethod, which takes a privilege id and a directory
            // id.
            this.MainContent.Add(
                new SHIM__Breadcrumb { 
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Manage Privileges", string.Empty }
                }.ToBanner(false),
                new ContentContainer(
                    new KnockoutContainer(this)
                    {
                        EntryPoint = "BmPrivilegesOverviewPage.Init",
                        InputArguments = new
                        {
                            initialData = GetData(this.ProviderId ?? CoreExConfig.UserDirectoryId),
                            activeDirectoryId = this.ProviderId ?? CoreExConfig.UserDirectoryId,
                            pageDataMethod = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, object>(GetData)),
                            addPrivilegeUrl = AddPrivilegePage.BuildUrl(),
                            deletePrivilegeMethod = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, int, object>(DeletePrivilege)),
                            effectivePrivilegesUrl = EffectivePrivilegesPage.BuildUrl(CoreExConfig.UserDirectoryId),
                            userDirectories = from d in dirs orderby d.UserDirectory_Name select new
                            {
                                Id = d.UserDirectory_Id,
                                Name = d.UserDirectory_Name
                            }
                        }
                    },
                    new ActionButtonContainer(
                        new OpenModalButtonLink()
                        {
                            InnerText = "Invalidate Privilege Cache",
                            Href = InvalidatePrivilegesCachePage.BuildUrl(),
                            Class = "button solid grey"
                        },
                        new OpenModalButtonLink()
                        {
                            InnerText = "View Effective Privileges",
                            Href = EffectivePrivilegesPage.BuildUrl(this.ProviderId ?? CoreExConfig.UserDirectoryId)
                        }
                    )
                )
            );

            this.IncludeClientResource(Privobex.Web.ClientResources.PrivobexLibWebCR.inedojq_frameddialog);
            this.IncludeClientResource(WebResources.dp_util_js);
        }

        /// <summary>
        /// These AJAX methods can be called directly through their data URLs, so they repeat the
        /// page's task requirement.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        [SecuredTaskRequired(SecuredTask.Admin_Manage_Users_And_Roles)]
        private static object GetData(int directoryId)
        {
            var privs = DB.Security_GetPrivileges(directoryId, null);
            // The role lookup is given null instead of an id. Both its Roles and
            // RoleTasks_Extended sets are joined below against the directory's privileges.
            var roles = StoredProcs.Security_GetRole(null).Execute();

            // The privileges are inner-joined to roles, so a privilege whose Role_Id matches no
            // role is left out. Each pair is then group-joined to its role's tasks. The label is
            // the role name, or the comma-joined task names when the name is null. For example, a
            // principal holding role "Deploy" on two applications yields one group with two
            // scopes.
            return
                from r in
                    from p in privs
                    join r in roles.Roles on p.Role_Id equals r.Role_Id
                    select new { p, r }
                join t in roles.RoleTasks_Extended on r.r.Role_Id equals t.Role_Id into roleTasks
                select new { r, taskNamesCsv = r.r.Role_Name ?? string.Join(", ", roleTasks.Select(t => t.Task_Name)) } into g
                orderby g.r.p.Principal_Name, g.taskNamesCsv
                group g.r.p by new { g.r.p.Principal_Name, roleName = g.taskNamesCsv } into g
                select new
                {
                    // Within a group, scopes sort by privilege type first. Within a type, scopes
                    // with both an application or group and an environment come first, then
                    // application-only, group-only and environment-only ones, each set ordered by
                    // its name.
                    Principal = g.Key.Principal_Name,
                    Role = g.Key.roleName,
                    Scopes =
                        from s in g
                        orderby s.PrivilegeType_Code,
                        (s.Application_Id != null || s.ApplicationGroup_Id != null) && s.Environment_Id != null descending,
                        s.Application_Id != null descending,
                        s.ApplicationGroup_Id != null descending,
                        s.Environment_Id != null descending,
                        s.Application_Name ?? s.ApplicationGroup_Name ?? s.Environment_Name
                        select new
                        {
                            Id = s.Privilege_Id,
                            Application = s.Application_Name,
                            ApplicationGroup = s.ApplicationGroup_Name,
                            Environment = s.Environment_Name,
                            Type = s.PrivilegeType_Code
                        }
                };
        }

        [AjaxMethod]
        [SecuredTaskRequired(SecuredTask.Admin_Manage_Users_And_Roles)]
        private static object DeletePrivilege(int privilegeId, int directoryId)
        {
            // The cache is cleared before the privilege is removed. The refreshed data then comes
            // back for the directory the client is showing.
            WebUserContext.InvalidateCache();
            DB.Security_RemovePrivilege(privilegeId);

            // The refreshed data for the client's directory is returned, so one request both
            // deletes and reloads.
            return GetData(directoryId);
        }
    }
}
