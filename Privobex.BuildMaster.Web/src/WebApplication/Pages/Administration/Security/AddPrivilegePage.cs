/*
 * Serves a modal administration page that adds permissions, or restrictions when Deny is set, for
 * one or more principals in a user directory. The server passes role, task, application, group and
 * environment lookups plus the client IDs of hidden fields to the client entry point
 * AddPrivilegePage.Init, which writes the user's choices into those hidden fields. On postback the
 * Add handler parses the hidden-field values and writes privilege rows through
 * DB.Security_AddPrivilege. It writes one row per selected role and one more for an anonymous role
 * that bundles the selected tasks. It then invalidates the web user context cache and closes the
 * modal.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    /// <summary>
    /// Only users holding the Privileges_Editor secured task can open the page, and it is shown as
    /// a modal at least 640 by 480.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.Privileges_Editor)]
    [PageTitle("Add Permission")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/administration/security/privileges/add")]
    internal sealed class AddPrivilegePage : BuildMasterSimplePage
    {
        /// <summary>
        /// When true, the title becomes "Add Restriction", the client receives deny = true, and
        /// every row is written with variable type "D" instead of "G".
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool? Deny { get; set; }
        /// <summary>
        /// When absent, the configured web user directory is used; the resolved id drives the
        /// principal picker, principal lookup and the stored rows.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? DirectoryId { get; set; }

        /// <summary>
        /// Both arguments are optional, so callers can link to the plain grant form or preselect
        /// deny mode and a directory.
        /// </summary>
        public static string BuildUrl(bool? deny = null, int? directoryId = null) => HttpArgumentProvider.BuildUrl<AddPrivilegePage>(Arg(nameof(Deny), deny), Arg(nameof(DirectoryId), directoryId));

        protected override void IncludePageClientResources()
        {
            base.IncludePageClientResources();

            this.IncludeClientResource(PrivobexLibWebCR.select2);
        }

        protected override void CreateChildControls()
        {
            if (this.Deny == true)
                this.Title = "Add Restriction";

            // The click handler captures this resolved id, so saving uses the same directory the
            // picker searched.
            var directoryId = this.DirectoryId ?? BuildMasterConfig.Web.UserDirectoryId;
            var ctlPrincipals = new PrincipalPicker
            {
                ID = "ctlPrincipals",
                AllowMultiple = true,
                DirectoryId = directoryId
            };
            // The client script fills these hidden fields: tasks as comma-separated tokens
            // prefixed R for role or T for task, and application scope as A or G plus an id.
            var ctlTasks = new SimpleHiddenField { ID = "ctlTasks" };
            var ctlApplicationScope = new SimpleHiddenField { ID = "ctlApplicationScope" };
            var ctlEnvironmentScope = new SimpleHiddenField { ID = "ctlEnvironmentScope" };
            var ctlFeedScope = new SimpleHiddenField { ID = "ctlFeedScope" };

            var allTasks = DB.Security_GetTasks().OrderBy(t => t.Task_Name);
            var allRoles = DB.Security_GetRoles(null).OrderBy(r => r.Role_Name);
            var allApplications = ApplicationCache.GetApplications(false);
            var allApplicationGroups = DB.ApplicationGroups_GetApplicationGroups();
            var allEnvironments = DB.Environments_GetEnvironments();

            // Each role and task maps to a tuple of name, application-scopeable flag,
            // environment-scopeable flag and false, with null role flags read as false.
            // appsOrganizedByGroups maps each group id to its name and its application ids ordered
            // by name. It starts from groups, so applications without a group appear only in
            // allApplicationsById.
            var ctlSummary = new KnockoutContainer(this)
            {
                ID = "ctlSummary",
                EntryPoint = "AddPrivilegePage.Init",
                GetInputArguments = c => new
                {
                    allRolesById = allRoles.ToDictionary(r => r.Role_Id.ToString(), r => Tuple.Create(r.Role_Name, ((bool?)r.Application_Scopeable_Indicator ?? false), ((bool?)r.Environment_Scopeable_Indicator ?? false), false)),
                    allTasksById = allTasks.ToDictionary(t => t.Task_Id.ToString(), t => Tuple.Create(t.Task_Name, (bool)t.Application_Scopeable_Indicator, (bool)t.Environment_Scopeable_Indicator, false)),
                    finalTaskId = ctlTasks.ClientID,
                    finalAppScopeId = ctlApplicationScope.ClientID,
                    finalEnvScopeId = ctlEnvironmentScope.ClientID,
                    finalFeedScopeId = ctlFeedScope.ClientID,
                    summaryId = c.ClientID,
                    allApplicationsById = allApplications.OrderBy(a => a.Application_Name).ToDictionary(a => a.Application_Id.ToString(), a => Tuple.Create(a.Application_Name, (int?)a.ApplicationGroup_Id)),
                    appsOrganizedByGroups = allApplicationGroups.OrderBy(g => g.ApplicationGroup_Name).GroupJoin(allApplications, g => (int?)g.ApplicationGroup_Id, (Applications_Extended a) => a.ApplicationGroup_Id, (g, applications) => new { g, applications }).Select(a => new { a, orderedApplications = a.applications.OrderBy(b => b.Application_Name).Select(w => w.Application_Id) }).Select(a => new { Group = a.a.g, Applications = a.orderedApplications }).ToDictionary(g => g.Group.ApplicationGroup_Id.ToString(), g => Tuple.Create(g.Group.ApplicationGroup_Name, g.Applications)),
                    allEnvironmentsById = allEnvironments.ToDictionary(e => e.Environment_Id.ToString(), e => e.Environment_Name),
                    deny = (this.Deny == true)
                }
            };
            // Hidden until the Add handler rejects a postback.
            var errorLabel = new InfoBox(InfoBoxType.Error, new SimpleHtml.P("A principal is required, along with assigned roles and/or tasks."))
            {
                Visible = false
            };
            var linkAdd = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Add"
            };
            linkAdd.Click += (s, e) =>
            {
                // Scope fields are optional; only a principal and a non-blank task value are
                // required.
                if (!ctlPrincipals.SelectedPrincipals.Any() || string.IsNullOrWhiteSpace(ctlTasks.Value))
                {
                    errorLabel.Visible = true;
                    return;
                }

                // For "R3,T7,T9", roleIds yields 3 and taskIds holds 7 and 9. roleIds is left
                // unmaterialised, so it is parsed again for each principal.
                var tasks = ctlTasks.Value.Split(',');
                var roleIds = tasks.Where(t => t[0] == 'R').Select(t => int.Parse(t.Substring(1)));
                var taskIds = tasks.Where(t => t[0] == 'T').Select(t => int.Parse(t.Substring(1))).ToList();

                // "A12" gives applicationId 12 and no group; "G4" gives applicationGroupId 4 and
                // no application. A null or other value leaves both null, which means no
                // application scope.
                int? applicationId = null;
                if (ctlApplicationScope.Value?.StartsWith("A") ?? false)
                    applicationId = int.Parse(ctlApplicationScope.Value.Substring(1));

                int? applicationGroupId = null;
                if (ctlApplicationScope.Value?.StartsWith("G") ?? false)
                    applicationGroupId = int.Parse(ctlApplicationScope.Value.Substring(1));

                var environmentId = ctlEnvironmentScope.Value.ParseInt();

                // Built once and reused to resolve every selected principal name.
                var user = Factory.CreateUserDirectory(directoryId);

                foreach (var principal in ctlPrincipals.SelectedPrincipals)
                {
                    var variableType = this.Deny == true ? "D" : "G";

                    var p = user.TryGetPrincipal(principal);

                    // The built-in anonymous, everyone and authenticated names override whatever
                    // the directory lookup returned, matched case-insensitively.
                    if (string.Equals(principal, UserDirectory.AnonymousUser.Name, StringComparison.OrdinalIgnoreCase))
                        p = UserDirectory.AnonymousUser;
                    if (string.Equals(principal, UserDirectory.EveryoneGroup.Name, StringComparison.OrdinalIgnoreCase))
                        p = UserDirectory.EveryoneGroup;
                    if (string.Equals(principal, UserDirectory.AuthenticatedGroup.Name, StringComparison.OrdinalIgnoreCase))
                        p = UserDirectory.AuthenticatedGroup;

                    // Only a principal resolved to an IUserDirectoryUser is stored as "U". A
                    // group, or a name the directory could not resolve, is stored as "G".
                    var principalType = p is IUserDirectoryUser ? "U" : "G";

                    // Every role row gets the same application, group and environment scope.
                    foreach (var roleId in roleIds)
                    {
                        DB.Security_AddPrivilege(
                            null,
                            directoryId,
                            principal,
                            principalType,
                            roleId,
                            applicationGroupId,
                            applicationId,
                            environmentId,
                            variableType
                        );
                    }

                    // Tasks are not stored one by one. With taskIds 7 and 9, the string "7,9" is
                    // passed to Security_GetOrAddAnonymousRole, and the returned role id gets a
                    // single privilege row like any other role.
                    if (taskIds.Count > 0)
                    {
                        int anonRoleId = DB.Security_GetOrAddAnonymousRole(string.Join(",", taskIds)).Value;
                        DB.Security_AddPrivilege(
                            null,
                            directoryId,
                            principal,
                            principalType,
                            anonRoleId,
                            applicationGroupId,
                            applicationId,
                            environmentId,
                            variableType
                        );
                    }
                }

                // Reached only after all rows for all principals are written. A failed validation
                // returns earlier and leaves the modal open with the error visible.
                WebUserContext.InvalidateCache();
                this.CloseModalWindow();
            };

            // Form order is error box, pickers, the summary container that hosts the client
            // script's output, then the Add and Close buttons.
            this.MainContent.Add(
                errorLabel,
                new SlimFormField("Principals:", ctlPrincipals),
                new SlimFormField("Task:", ctlTasks),
                new SlimFormField("For application or group:", ctlApplicationScope),
                new SlimFormField("For environment:", ctlEnvironmentScope),
                new SlimFormField("Summary:", ctlSummary),
                new ActionButtonContainer(
                    linkAdd,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
