/*
 * Hollow button-styled link, either to an explicit href or, from a server row, to that server's
 * details page labeled with the server name.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class ServerButtonLink : ButtonLink
    {
        public ServerButtonLink()
        {
        }

        public ServerButtonLink(string href, string text)
            : base(href, text)
        {
        }

        /// <summary>
        /// Takes the URL from the server id and the text from the server name.
        /// </summary>
        public ServerButtonLink(global::Privobex.BuildMaster.Data.Tables.Servers server)
            : base(Pages.Administration.Environments.Servers.ServerDetailsPage.BuildUrl(server.Server_Id), server.Server_Name)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.Classes.Add("button");
            this.Classes.Add("hollow");
        }
    }
}
