/*
 * Creates a server role or edits an existing one, depending on whether the optional ServerRoleId
 * loads a role. The form has a validated name and a multi-server selector, which is preloaded with
 * servers already in the role. On save, the trimmed name, the selected server ids as CSV and the
 * query id go to a single create-or-update call. The modal then closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles
{
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [PageTitle("Create Server Role")]
    [CanonicalUrl("/administration/server-roles/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageResources)]
    internal sealed class EditServerRolePage : BuildMasterSimplePage
    {
        /// <summary>
        /// Null means the page creates a new role, keeping the attribute's "Create Server Role"
        /// title.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ServerRoleId { get; set; }

        public static string BuildUrl(int? serverRoleId = null)
        {
            return HttpArgumentProvider.BuildUrl<EditServerRolePage>(Arg(nameof(ServerRoleId), serverRoleId));
        }

        protected override void CreateChildControls()
        {
            var role = DB.ServerRoles_GetServerRole(this.ServerRoleId);
            if (role != null)
                this.Title = "Edit " + role.ServerRole_Name + " Server Role";
            
            var txtName = new SimpleInput
            {
                Required = true,
                Value = role?.ServerRole_Name,
                ServerValidate = value =>
                {
                    // Compares trimmed names case-insensitively against every role except the one
                    // being edited. For example, " web " clashes with an existing "Web". On
                    // create, role is null, so every role counts.
                    if (DB.ServerRoles_GetServerRoles().Any(sr => string.Equals(sr.ServerRole_Name.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase) && sr.ServerRole_Id != role?.ServerRole_Id))
                        return new Privobex.Web.ValidationResults(false, "Server roles must have a unique name");
                    // Runs only after the uniqueness check passes, and its result becomes the
                    // validation result.
                    return CommonNameValidator.ServerRole(value);
                }
            };

            var txtServers = new MultipleServerSelector();
            // Preselects the names of the servers that currently have this role. A new role starts
            // with none.
            if (role != null)
                txtServers.SelectedTags.AddRange(DB.Servers_SearchServers(Has_ServerRole_Id: role.ServerRole_Id).Servers.Select(s => s.Server_Name));

            var btn = new PostBackButtonLink("Save Server Role", () =>
            {
                var name = txtName.Value.Trim();
                var roleId = this.ServerRoleId;

                // A null roleId means create, and a value means update that role with this name
                // and server list.
                DB.ServerRoles_CreateOrUpdateServerRole(name, txtServers.SelectedServerIdsCsv, roleId);
                this.CloseModalWindow(true);
            });

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new SlimFormField("Servers:", txtServers),
                new ActionButtonContainer(
                    btn,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
