/*
 * A modal page that grants or restricts permissions on the current application for one or more
 * directory principals. It builds a principal picker, two hidden fields that a client-side
 * Knockout script fills in, and a summary container that passes the scopeable roles, tasks and
 * environments to that script. When Add is posted, the hidden task value is split into role and
 * task IDs. Each selected principal then gets one privilege per role and, if any tasks were
 * chosen, one more privilege for a role built from those task IDs. Afterwards the cached user
 * context is invalidated and the modal closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using PrincipalPicker = Privobex.BuildMaster.Web.Controls.PrincipalPicker;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings
{
    [ModalPage]
    [ApplicationCanonicalUrl("/privileges/add")]
    [PageTitle("Add Permission")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Security_AddApplicationMembers)]
    internal sealed class ApplicationAddPrivilegePage : ApplicationSimplePageBase
    {
        /// <summary>
        /// True changes the title and stores every privilege with "D" instead of "G"; null and
        /// false both grant.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool? Deny { get; set; }

        public static string BuildUrl(int applicationId, bool? deny = null)
        {
            return BuildBaseUrl<ApplicationAddPrivilegePage>(applicationId, Arg("Deny", deny));
        }

        protected override void CreateChildControls()
        {
            if (this.Deny == true)
                this.Title = "Add Restriction";

            // The same directory ID feeds the picker, the lookup of principals on Add, and every
            // stored privilege.
            var directoryId = BuildMasterConfig.Web.UserDirectoryId;

            var ctlPrincipals = new PrincipalPicker
            {
                ID = "ctlPrincipals",
                AllowMultiple = true,
                DirectoryId = directoryId
            };
            // These fields have no visible editor here; the script finds them through the client
            // IDs passed in the summary's input arguments and writes their values.
            var ctlTasks = new SimpleHiddenField { ID = "ctlTasks" };
            var ctlEnvironmentScope = new SimpleHiddenField { ID = "ctlEnvironmentScope" };
            // Only roles and tasks whose Application_Scopeable_Indicator is true are offered,
            // sorted by name and keyed by their ID as a string.
            var allTasks = DB.Security_GetTasks()
                .Where(t => t.Application_Scopeable_Indicator == true)
                .OrderBy(t => t.Task_Name);
            var allRoles = DB.Security_GetRoles(null)
                .Where(r => r.Application_Scopeable_Indicator == true)
                .OrderBy(r => r.Role_Name);
            var allEnvironments = DB.Environments_GetEnvironments();
            var ctlSummary = new KnockoutContainer(this)
            {
                ID = "ctlSummary",
                EntryPoint = "ApplicationAddPrivilegePage.Init",
                GetInputArguments = c => new
                {
                    roles = allRoles.ToDictionary(r => r.Role_Id.ToString(), r => new { name = r.Role_Name, env = ((bool?)r.Environment_Scopeable_Indicator) ?? false }),
                    tasks = allTasks.ToDictionary(t => t.Task_Id.ToString(), t => new { name = t.Task_Name, env = (bool)t.Environment_Scopeable_Indicator }),
                    ctlTasksId = ctlTasks.ClientID,
                    ctlEnvironmentScopeId = ctlEnvironmentScope.ClientID,
                    lnkAddId = c.ClientID,
                    environments = allEnvironments.ToDictionary(e => e.Environment_Id.ToString(), e => e.Environment_Name),
                    deny = this.Deny == true,
                    appName = this.ApplicationInfo.Application_Name
                }
            };
            var ctlRequiredFields = new InfoBox(
                InfoBoxType.Error,
                new P("A principal is required, along with assigned roles and/or tasks."))
            {
                Visible = false
            };
            var lnkAdd = new PostBackButtonLink
            {
                InnerText = "Add"
            };

            lnkAdd.Click += (s, e) => {
                // A principal and a non-blank task value are both required; otherwise the error
                // box is shown and nothing is saved.
                if (!ctlPrincipals.SelectedPrincipals.Any() || string.IsNullOrWhiteSpace(ctlTasks.Value))
                {
                    ctlRequiredFields.Visible = true;
                    return;
                }

                // Each token is a letter and a number: "R3,T7,T12" yields role 3 and tasks 7 and
                // 12.
                var tokens = ctlTasks.Value.Split(',');

                // This query is not materialized, so it is re-evaluated for each principal in the
                // loop below.
                var roleIDs = from t in tokens
                              where t[0] == 'R'
                              select int.Parse(t.Substring(1));
                // Materialized so that Count can decide whether a task-bundle privilege is needed.
                var taskIDs = (from t in tokens
                               where t[0] == 'T'
                               select int.Parse(t.Substring(1))).ToList();
                var envID = AH.ParseInt(ctlEnvironmentScope.Value);

                var dir = Factory.CreateUserDirectory(directoryId);

                foreach (var principal in ctlPrincipals.SelectedPrincipals)
                {
                    // The anonymous user and the everyone and authenticated groups are matched by
                    // name, ignoring case, and replace whatever the directory lookup returned.
                    var account = dir.TryGetPrincipal(principal);
                    if (String.Equals(principal, UserDirectory.AnonymousUser.Name, StringComparison.OrdinalIgnoreCase))
                        account = UserDirectory.AnonymousUser;

                    if (String.Equals(principal, UserDirectory.EveryoneGroup.Name, StringComparison.OrdinalIgnoreCase))
                        account = UserDirectory.EveryoneGroup;

                    if (String.Equals(principal, UserDirectory.AuthenticatedGroup.Name, StringComparison.OrdinalIgnoreCase))
                        account = UserDirectory.AuthenticatedGroup;

                    // Only a resolved user counts as "U"; a group, or a null account when lookup
                    // fails, becomes "G".
                    string principalType = account is IUserDirectoryUser ? "U" : "G"; 

                    foreach (var roleID in roleIDs)
                    {
                        DB.Security_AddPrivilege(null, directoryId, principal, principalType, roleID, null, this.ApplicationId, envID, this.Deny == true ? "D" : "G");
                    }
                    if (taskIDs.Count > 0)
                    {
                        // All chosen tasks go into a single role keyed by their comma-joined IDs
                        // (tasks 7 and 12 give "7,12"), so each principal gets one row for the
                        // whole set.
                        DB.Security_AddPrivilege(null, directoryId, principal, principalType, DB.Security_GetOrAddAnonymousRole(string.Join(",", taskIDs)).Value, null, this.ApplicationId, envID, this.Deny == true ? "D" : "G");
                    }
                }
                // Runs once, after every principal has been processed, so that later requests see
                // the new privileges.
                WebUserContext.InvalidateCache();
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                ctlRequiredFields,
                new SlimFormField("Principals:", ctlPrincipals),
                new SlimFormField("Task:", ctlTasks),
                new SlimFormField("For environment:", ctlEnvironmentScope),
                new SlimFormField("Summary:", ctlSummary),
                new ActionButtonContainer(lnkAdd, new CloseModalButtonLink())
            );
        }
    }
}
