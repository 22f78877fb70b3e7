/*
 * Modal confirmation page that permanently deletes the server named by the ServerId query-string
 * argument. ValidatePrivileges checks the permission for that specific server. CreateChildControls
 * loads the server to build the title, then shows a warning with a Delete button and a close
 * button. The deletion itself runs only in the button's postback Click handler, after which the
 * modal is closed.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Extensions.Configurations;
using Privobex.BuildMaster.Web.Security;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers
{
    [LicenseNotRequired]
    [ModalPage(Width = 640, Height = 250)]
    [CanonicalUrl("/administration/environments/servers/delete")]
    internal sealed class DeleteServerPage : BuildMasterPage, IPrivilegesValidator
    {
        [QueryStringArgument]
        public int ServerId { get; set; }

        public static string BuildUrl(int serverId) => BuildBaseUrl<DeleteServerPage>(Arg("ServerId", serverId));

        void IPrivilegesValidator.ValidatePrivileges()
        {
            // The permission check is scoped to this server's ID; failing it throws
            // SecurityException.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Server_Instances_Manage, serverId: this.ServerId))
                throw new System.Security.SecurityException();
        }

        protected override void CreateChildControls()
        {
            // First() throws if no server with this ID comes back.
            var server = DB.Servers_GetServer(this.ServerId).Servers.First();
            this.Title = "Delete " + server.Server_Name + " Server";

            var deleteServerLinkButton = new PostBackButtonLink
            {
                InnerText = "Delete Server"
            };

            // Runs only when the button posts back, so merely opening the page never deletes
            // anything.
            deleteServerLinkButton.Click += (s, e) =>
            {
                DB.Servers_DeleteServer(this.ServerId);
                // Closes the modal once the delete call has returned.
                this.CloseModalWindow(closingAction: true);
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning,
                    new P("Deleting a server is a permanent action and may result in build failures. Are you sure you want to permanently delete this server?")
                ),
                new ActionButtonContainer(deleteServerLinkButton, new CloseModalButtonLink())
            );
        }
    }
}
