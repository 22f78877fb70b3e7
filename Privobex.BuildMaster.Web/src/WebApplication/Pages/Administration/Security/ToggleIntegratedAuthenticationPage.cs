/*
 * Lets an administrator turn integrated authentication on or off from a modal page. It first looks
 * for an original logon user name in the request items. If there is none and the server software
 * does not start with the "Privobex-IWS" prefix, the page shows only a warning and a Close button.
 * Otherwise it names the user who would be logged in and shows a checkbox bound to the stored
 * setting. A Save button writes the checkbox state and closes the modal.
 */
using System;
using System.Web.UI.WebControls;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSecurity)]
    [Privobex.Web.PageFree.ModalPage(Width = 640, Height = 300)]
    [Privobex.Web.PageFree.PageTitle("Toggle Integrated Authentication")]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/security/toggle-integrated-authentication")]
    internal sealed class ToggleIntegratedAuthenticationPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ToggleIntegratedAuthenticationPage>();
        }

        protected override void CreateChildControls()
        {
            // The value falls back to empty so that StartsWith below is never called on null when
            // the server variable is absent.
            string serverSoftware = this.Context.Request.ServerVariables["SERVER_SOFTWARE"] ?? string.Empty;
            // The null-conditional yields null when the item is missing, and IsNullOrEmpty then
            // treats that like an empty name.
            string username = this.Context.Items["ORIGINAL_LOGON_USER"]?.ToString();

            // The warning needs both conditions. A missing name on a server whose software starts
            // with the prefix still reaches the form, and the bold name is then empty.
            if (string.IsNullOrEmpty(username) && !serverSoftware.StartsWith("Privobex-IWS", StringComparison.OrdinalIgnoreCase))
            {
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Warning, new P("The LOGON_USER server variable is not available. Make sure Windows Authentication is enabled in this website in IIS to use integrated authentication.")),
                    new ActionButtonContainer(
                        new CloseModalButtonLink()
                    )
                );
                return;
            }

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P(
                        "Integrated authentication allows you to authenticate with this software using your workstation's credentials. When enabled, you will no longer get login prompts from this software, and be automatically logged in as: ",
                        new B(username)
                    )
                )
            );

            // The checkbox starts from the current configuration value, so opening the page and
            // saving without changes writes the same value back.
            var chkEnabled = new SimpleCheckBox()
            {
                Text = "Enable integrated authentication",
                Checked = BuildMasterConfig.Web.IntegratedAuthenticationEnabled
            };

            var btnSave = new PostBackButtonLink("Save", () =>
            {
                BuildMasterConfig.Web.IntegratedAuthenticationEnabled = chkEnabled.Checked;
                this.CloseModalWindow(true);
            });

            this.MainContent.Add(
                new P(chkEnabled),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
