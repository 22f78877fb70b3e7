/*
 * Shows a modal form holding the stored license key, a notice about invalid keys, and Save and
 * Close buttons. On Save the trimmed text is compared with the stored key. Only a different key is
 * written, and then the stored activation code is cleared and the licensing and user-context
 * caches are invalidated. The modal closes whether or not anything changed.
 */
using Privobex.BuildMaster.Licensing;
using Privobex.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    [Privobex.Licensing.LicenseNotRequired]
    [Privobex.Web.PageFree.PageTitle("Change License Key")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSecurity)]
    [Privobex.Web.PageFree.ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [Privobex.Web.PageFree.CanonicalUrl("/administration/licensing/change-license-key")]
    internal sealed class ChangeLicenseKeyPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<ChangeLicenseKeyPage>();
        }

        protected override void CreateChildControls()
        {
            // The box is prefilled with the current key, and Required plus the 200-character limit
            // bound what can be submitted.
            var txtLicenseKey = new ValidatingTextBox
            {
                Text = BuildMasterConfig.Licensing.Key,
                Required = true,
                MaxLength = 200
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                // Because of the trim, a key that differs only by surrounding whitespace, such as
                // " ABC " against "ABC", counts as unchanged and nothing is written.
                string newLicenseKey = txtLicenseKey.Text.Trim();

                if (newLicenseKey != BuildMasterConfig.Licensing.Key)
                {
                    BuildMasterConfig.Licensing.Key = newLicenseKey;
                    // The activation code is reset together with the key, and both caches are
                    // invalidated afterwards so later reads see the new values rather than cached
                    // ones.
                    BuildMasterConfig.Licensing.ActivationCode = string.Empty;

                    LicensingInformation.InvalidateCache();
                    UserContext.InvalidateCache();
                }

                // This also runs when the key is unchanged, so pressing Save with no edit just
                // closes the window.
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                InfoBox.Info(
                    new P(
                        "Setting an incorrect or invalid license key will immediately deactivate most functionality within BuildMaster. You can access your current license keys or request a new one at ",
                        new A("my.vendor.example") { Href = "https://my.vendor.example/?utm_source=BuildMaster&utm_medium=product&utm_content=license&utm_campaign=BuildMaster6", Target = "_blank" },
                        "."
                    )
                ),
                new SlimFormField(Html.Literal("License key:"), txtLicenseKey),
                new ActionButtonContainer(
                        btnSave,
                        new CloseModalButtonLink()
                )
            );
        }
    }
}
