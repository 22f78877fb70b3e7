/*
 * Shows a modal form that creates a variable at one scope: global, application group, application,
 * deployable, environment or server. The scope comes from whichever query-string id
 * GetVariableScopeCode finds set first, in its fixed order. That scope drives the title, the item
 * list offered, the item preselected and which id the save takes from that list. On Create, the
 * user's privileges are checked for the resulting application and environment ids, the definition
 * is written with a create-or-update call, and the modal closes.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Domains = Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    /// <summary>
    /// The attribute gates the page on ManageSystemVariables; the Create handler repeats that check
    /// with the application and environment ids it will write.
    /// </summary>
    [CanonicalUrl("/variables/system/create")]
    [ModalPage]
    [Tag("variables")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemVariables)]
    internal sealed class CreateSystemVariableDefinitionPage : BuildMasterPage, IScopedByApplication, IScopedByEnvironment
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? DeployableId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }

        /// <summary>
        /// Each argument becomes a query-string value. When several are given, the first in
        /// GetVariableScopeCode's order sets the scope and the rest are written unchanged on save;
        /// for example, applicationId 5 with environmentId 3 makes an application variable stored
        /// with environment 3.
        /// </summary>
        public static string BuildUrl(int? applicationGroupId = null, int? applicationId = null, int? deployableId = null, int? environmentId = null, int? serverId = null)
        {
            return BuildBaseUrl<CreateSystemVariableDefinitionPage>(
                Arg(nameof(ApplicationGroupId), applicationGroupId),
                Arg(nameof(ApplicationId), applicationId),
                Arg(nameof(DeployableId), deployableId),
                Arg(nameof(EnvironmentId), environmentId),
                Arg(nameof(ServerId), serverId)
            );
        }

        protected override void CreateChildControls()
        {
            // Must run before the title, the list and the save are set up, as all three branch on
            // this code.
            var scope = this.GetVariableScopeCode();
            var itemName = this.GetItemName(scope);

            this.Title = "Create New " + Domains.VariableScope.GetName(scope) + " Variable";

            var txtName = new ValidatingTextBox
            {
                Required = true,
                ValidationExpression = "[^$]+",
                ValidatorText = "Cannot contain a \"$\""
            };

            var txtValue = new ValidatingTextBox();
            // For the global scope this list is empty, and its field is hidden below. The
            // preselection coalesces the ids in the same order as GetVariableScopeCode, so the
            // chosen value belongs to this list's scope.
            var selectScope = this.CreateSelectList(scope);
            // The list starts on the item the query string names.
            selectScope.SelectedValue = (this.ApplicationGroupId ?? this.ApplicationId ?? this.DeployableId ?? this.EnvironmentId ?? this.ServerId)?.ToString();


            var btnCreate = new PostBackButtonLink
            {
                InnerText = "Create"
            };

            // Save writes the item picked in the scope list in place of the query string's id of
            // that scope, once the user is checked for it. It is create-or-update, so an existing
            // name at the same scope gets its value replaced.
            btnCreate.Click += (s, e) =>
                {
                    // Example: query EnvironmentId=3 and ServerId=9 gives scope Environment; if
                    // the list shows 7, environmentId becomes 7 and serverId stays 9. If
                    // AH.ParseInt returns null for the list value, that scope's id is written as
                    // null.
                    int? Picked(string itemScope, int? queried) => scope == itemScope ? AH.ParseInt(selectScope.SelectedValue) : queried;
                    // Runs before the write and uses the same Picked ids, so the check covers the
                    // application and environment actually saved rather than those in the query
                    // string.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageSystemVariables, applicationId: Picked(Domains.VariableScope.Application, this.ApplicationId), environmentId: Picked(Domains.VariableScope.Environment, this.EnvironmentId));
                    // The name and value come straight from the text boxes, and the five scope ids
                    // come from Picked.
                    DB.Variables_CreateOrUpdateVariableDefinition(
                        txtName.Text,                
                        environmentId: Picked(Domains.VariableScope.Environment, this.EnvironmentId),
                        serverId: Picked(Domains.VariableScope.Server, this.ServerId),
                        applicationGroupId: Picked(Domains.VariableScope.ApplicationGroup, this.ApplicationGroupId),
                        applicationId: Picked(Domains.VariableScope.Application, this.ApplicationId),
                        deployableId: Picked(Domains.VariableScope.Deployable, this.DeployableId),
                        value: txtValue.Text,
                        convertExpressions: YNIndicator.No
                    );

                    this.CloseModalWindow();
                };

            // The scope field is hidden only for the global scope, where the list has no items.
            this.MainContent.Add(
                new SlimFormField(
                    Domains.VariableScope.GetName(scope) + ":",
                    selectScope
                )
                {
                    Visible = scope != Domains.VariableScope.Global
                },
                new SlimFormField("Name:", txtName),
                new SlimFormField("Value:", txtValue),
                new ActionButtonContainer(
                    btnCreate, 
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Looks up the item named by the query-string id for the given scope and returns its name;
        /// deployable, environment and server lookups take the first row returned. The global
        /// scope, or a lookup that finds nothing, gives an empty string.
        /// </summary>
        private string GetItemName(string scope)
        {
            if (scope == Domains.VariableScope.Application)
            {
                var application = DB.Applications_GetApplication(this.ApplicationId);
                if (application != null)
                {
                    return application.Application_Name;
                }
            }
            else if (scope == Domains.VariableScope.ApplicationGroup)
            {
                var group = DB.ApplicationGroups_GetApplicationGroup(this.ApplicationGroupId);
                if (group != null)
                {
                    return group.ApplicationGroup_Name;
                }
            }
            else if (scope == Domains.VariableScope.Deployable)
            {
                var deployable = DB.Applications_GetDeployable(this.DeployableId).FirstOrDefault();
                if (deployable != null)
                {
                    return deployable.Deployable_Name;
                }
            }
            else if (scope == Domains.VariableScope.Environment)
            {
                var environment = DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.FirstOrDefault();
                if (environment != null)
                {
                    return environment.Environment_Name;
                }
            }
            else if (scope == Domains.VariableScope.Server)
            {
                var server = DB.Servers_GetServer(this.ServerId).Servers.FirstOrDefault();
                if (server != null)
                {
                    return server.Server_Name;
                }
            }


            return string.Empty;
        }
        /// <summary>
        /// Lists every item of the scope as name and id pairs, and deployable entries also carry
        /// their application's name. The global scope returns an empty SelectList.
        /// </summary>
        private SelectList CreateSelectList(string scope)
        {
            System.Collections.Generic.IEnumerable<SelectListItem> items = null;

            if (scope == Domains.VariableScope.Application)
                items = DB.Applications_GetApplications(null).Select(i => new SelectListItem(i.Application_Name, i.Application_Id.ToString()));
            else if (scope == Domains.VariableScope.ApplicationGroup)
                items = DB.ApplicationGroups_GetApplicationGroups().Select(i => new SelectListItem(i.ApplicationGroup_Name, i.ApplicationGroup_Id.ToString()));
            else if (scope == Domains.VariableScope.Deployable)
                items = DB.Applications_GetDeployables(null).Select(i => new SelectListItem(i.Deployable_Name, i.Deployable_Id.ToString(), false, i.Application_Name));
            else if (scope == Domains.VariableScope.Environment)
                items = DB.Environments_GetEnvironments().Select(i => new SelectListItem(i.Environment_Name, i.Environment_Id.ToString()));
            else if (scope == Domains.VariableScope.Server)
                items = DB.Servers_GetServers(YNIndicator.No).Select(i => new SelectListItem(i.Server_Name, i.Server_Id.ToString()));
            else
                return new SelectList();

            return new SelectList(items);
        }

        /// <summary>
        /// Checks the ids in a fixed order and returns at the first one set. ApplicationGroupId
        /// therefore wins over all others, and ServerId counts only when the rest are absent; with
        /// none set, the scope is global.
        /// </summary>
        private string GetVariableScopeCode()
        {
            if (this.ApplicationGroupId.HasValue) return Domains.VariableScope.ApplicationGroup;
            if (this.ApplicationId.HasValue) return Domains.VariableScope.Application;
            if (this.DeployableId.HasValue) return Domains.VariableScope.Deployable;
            if (this.EnvironmentId.HasValue) return Domains.VariableScope.Environment;
            if (this.ServerId.HasValue) return Domains.VariableScope.Server;

            return Domains.VariableScope.Global;
        }
    }
}
