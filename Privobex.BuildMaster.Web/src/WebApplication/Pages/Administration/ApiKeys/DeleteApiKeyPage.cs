/*
 * A modal confirmation that deletes one API key when its button is posted back, then closes the
 * modal. The key id is a required query-string argument.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    [CanonicalUrl("/administration/api-keys/delete")]
    [ModalPage]
    [PageTitle("Delete API Key")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApiKeys)]
    internal sealed class DeleteApiKeyPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int ApiKeyId { get; set; }

        public static string BuildUrl(int apiKeyId) => HttpArgumentProvider.BuildUrl<DeleteApiKeyPage>(Arg(nameof(ApiKeyId), apiKeyId));

        protected override void CreateChildControls()
        {
            // If the key is already gone, for example deleted in another window, the modal closes
            // at once and nothing else is built.
            if (DB.ApiKeys_GetApiKey(this.ApiKeyId) == null)
            {
                this.CloseModalWindow();
                return;
            }

            // The delete only runs on postback, when this button is clicked. Rendering the page
            // alone never deletes anything.
            var button = new PostBackButtonLink("Delete API Key", () =>
                {
                    DB.ApiKeys_DeleteApiKey(this.ApiKeyId);
                    this.CloseModalWindow();
                })
            { Class = "button solid red" };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Deleting this API key may remove third-party access to the BuildMaster Native API. To restore access, you may create a new key.")
                ),
                new ActionButtonContainer(button, new CloseModalButtonLink() { InnerText = "Cancel" })
            );
        }
    }
}
