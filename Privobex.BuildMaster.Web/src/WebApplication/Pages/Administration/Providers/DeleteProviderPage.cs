/*
 * Modal confirmation page that permanently deletes one provider, identified by the ProviderId
 * query-string argument. CreateChildControls loads the provider first and throws if it does not
 * exist, so a bad id fails before anything is shown. The title names the provider and its type.
 * The delete button's postback handler removes the provider and closes the modal; the other button
 * only closes it.
 */
using System;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers
{
    [LicenseNotRequired]
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageServerSettings)]
    [Tag("source-control")]
    [Tag("issue-tracking")]
    [CanonicalUrl("/administration/providers/delete")]
    internal sealed class DeleteProviderPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int ProviderId { get; set; }

        /// <summary>
        /// Produces this page's URL with the provider id as the required ProviderId argument.
        /// </summary>
        public static string BuildUrl(int providerId)
        {
            return HttpArgumentProvider.BuildUrl<DeleteProviderPage>(Arg("ProviderId", providerId));
        }

        protected override void CreateChildControls()
        {
            var provider = DB.Providers_GetProvider(this.ProviderId);

            if (provider == null)
                throw new InvalidOperationException("Invalid provider.");

            // The type code is turned into a display name, so a provider named Main whose code
            // maps to Git gives "Delete Main Git Provider".
            this.Title = "Delete " + provider.Provider_Name + " " + ProviderTypes.GetName(provider.ProviderType_Code) + " Provider";

            var deleteButton = new PostBackButtonLink
            {
                InnerText = "Delete Provider"
            };
            // Runs only when this button posts back, and deletes by the query-string id rather
            // than through the loaded provider object.
            deleteButton.Click += (s, e) =>
            {
                DB.Providers_DeleteProvider(this.ProviderId);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning, new P { InnerText = "Deleting a provider is a permanent action." }),
                new ActionButtonContainer(deleteButton, new CloseModalButtonLink())
            );
        }
    }
}
