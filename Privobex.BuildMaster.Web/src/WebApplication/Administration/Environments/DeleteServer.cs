/*
 * Shows a pop-up page that confirms deleting one server and then deletes it. CreateChildControls
 * loads the server row named by the serverId query string and builds the page: a warning box, a
 * delete button and a close button. The delete button's click handler runs the delete procedure
 * and closes the window, pointing it at the server overview page. ServerId re-reads the query
 * string on each access, so the lookup and the delete both act on the same request value.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("servers")]
    public sealed class DeleteServer : LegacyPopUpPageBase
    {
        public DeleteServer()
        {
            // Placeholder title, replaced in CreateChildControls once the server's name is known.
            this.Title = "Delete Server";
        }

        /// <summary>
        /// Returns false for the base page's license-check setting.
        /// </summary>
        public override bool PerformLicenseCheck => false;

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion => Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq152;
        /// <summary>
        /// Declares ManageServers as the task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new[] { SecuredTask.ManageServers };

        private int ServerId => parseQueryStringId("serverId", true);

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var server = StoredProcs.Environments_GetServer(this.ServerId).ExecuteDataRow();
            // An unknown id throws before any controls are built, so a missing server is never
            // offered for deletion.
            if (server == null)
                throw new InvalidOperationException("Server not found.");

            // For a server named "web01", the title becomes "Delete web01 Server".
            this.Title = "Delete " + server["Server_Name"].ToString() + " Server";

            var btnDelete = new PostBackButtonLink
            {
                InnerText = "Delete Server"
            };
            // This handler runs only on a postback from the button, after CreateChildControls has
            // rebuilt the button.
            btnDelete.Click += (s, e) =>
                {
                    StoredProcs.Environments_DeleteServer(this.ServerId).ExecuteNonQuery();
                    // Closes the window only after the delete call returns, handing it the
                    // overview page URL.
                    CloseWindow(ServerOverviewPage.BuildUrl());
                };

            MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.Warning,
                    new Privobex.Web.Controls.SimpleHtml.P("Deleting a server is a permanent action and may result in build failures. Are you sure you want to permanently delete this server?")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
