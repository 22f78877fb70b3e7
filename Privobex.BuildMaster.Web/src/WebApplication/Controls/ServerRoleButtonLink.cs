/*
 * Link styled with the orange and default-hovered classes, pointing either to a given href or to a
 * server role's details page labeled with its name.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ServerRoles;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class ServerRoleButtonLink : ButtonLink
    {
        public ServerRoleButtonLink()
        {
        }

        public ServerRoleButtonLink(string href, string text)
            : base(href, text)
        {
        }

        /// <summary>
        /// URL comes from the role id, text from the role name.
        /// </summary>
        public ServerRoleButtonLink(ServerRoles_Extended serverRole)
            : base(ServerRoleDetailsPage.BuildUrl(serverRole.ServerRole_Id), serverRole.ServerRole_Name)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.Classes.Add("orange");
            this.Classes.Add("default-hovered");
        }
    }
}
