/*
 * Shows the source control providers returned by Providers_GetProviders as a modal pick list. Each
 * entry links to the import page, carrying the script type code and setting the chosen provider
 * id. Picking an entry therefore sends the import down its source control branch, while the close
 * button leaves without choosing.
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
    [PageTitle("Select Source Control Provider")]
    [CanonicalUrl("/administration/scripts/select-provider")]
    [SecuredTaskRequired(SecuredTask.ScriptRepositoryManage)]
    [Tag("script-repository")]
    internal sealed class SelectScriptProviderPage : BuildMasterPage
    {
        [QueryStringArgument]
        public string ScriptTypeCode { get; set; }

        public static string BuildUrl(string scriptTypeCode)
        {
            return BuildBaseUrl<SelectScriptProviderPage>(
                Arg("ScriptTypeCode", scriptTypeCode)
            );
        }

        protected override void CreateChildControls()
        {
            // The server id is passed as null so that the import page builds a source control
            // browser for this provider rather than a server file browser.
            this.MainContent.Add(
                new P("Select the source control provider to import the script from."),
                ItemPickList.Create(
                    DB.Providers_GetProviders(ProviderTypes.SourceControl, null, null),
                    p => p.Provider_Name,
                    null,
                    p => ImportScriptPage.BuildUrl(this.ScriptTypeCode, null, p.Provider_Id)
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
