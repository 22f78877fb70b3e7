/*
 * Shows the servers returned by Environments_GetServers as a modal pick list. Each entry links to
 * the import page with the script type code and that server's id, so the import reads the file
 * through the server's agent. The close button leaves without choosing.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [ModalPage]
    [PageTitle("Select Server")]
    [CanonicalUrl("/administration/scripts/select-server")]
    [SecuredTaskRequired(SecuredTask.ScriptRepositoryManage)]
    [Tag("script-repository")]
    internal sealed class SelectScriptServerPage : BuildMasterPage
    {
        [QueryStringArgument]
        public string ScriptTypeCode { get; set; }

        public static string BuildUrl(string scriptTypeCode)
        {
            return BuildBaseUrl<SelectScriptServerPage>(
                Arg("ScriptTypeCode", scriptTypeCode)
            );
        }

        protected override void CreateChildControls()
        {
            // The provider id is left null so that the import page shows the server file browser
            // and loads through the agent rather than through source control.
            this.MainContent.Add(
                new P("Select the server to import the script from."),
                ItemPickList.Create(
                    StoredProcs.Environments_GetServers(YN.No).Execute(),
                    s => s.Server_Name,
                    null,
                    s => ImportScriptPage.BuildUrl(this.ScriptTypeCode, s.Server_Id, null)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
