/*
 * Confirms and performs the deletion of one server role, identified by the inherited ServerRoleId.
 * The role is loaded through the inherited ServerRole property, and the page throws if it does not
 * exist. A red post-back button deletes the role by id and closes the modal. Besides the warning
 * box, nothing checks for plans that depend on the role.
 */
using System;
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
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles
{
    [ModalPage(MinimumWidth = 500)]
    [CanonicalUrl("/administration/server-roles/delete")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageResources)]
    internal sealed class DeleteServerRolePage : ServerRolePageBase
    {
        /// <summary>
        /// Builds the URL with the ServerRoleId argument, which the base page reads back.
        /// </summary>
        public static string BuildUrl(int serverRoleId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteServerRolePage>(Arg(nameof(ServerRoleId), serverRoleId));
        }

        protected override void CreateChildControls()
        {
            var role = this.ServerRole;
            // Stops rendering with an exception instead of showing a delete form for a role that
            // is missing.
            if (role == null)
                throw new InvalidOperationException("Server role does not exist.");

            this.Title = "Delete " + role.ServerRole_Name + " Server Role";
            
            var delBtn = new PostBackButtonLink
            {
                InnerText = "Delete Server Role"
            };
            delBtn.Classes.Add("red");

            // Deletes by ServerRoleId rather than by the loaded role object. The modal is then
            // closed without extra arguments.
            delBtn.Click += (s, e) =>
            {
                DB.ServerRoles_DeleteServerRole(this.ServerRoleId);
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                InfoBox.Warning("Deleting a server role is permanent and may affect plans that depend on it."),
                new ActionButtonContainer(
                    delBtn,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
