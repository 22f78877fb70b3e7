/*
 * Renders a modal form where a user with licensing rights enters a license key. On submit, the key
 * is parsed, checked against the keys already loaded, and stored only if new. After storing,
 * licensing data is reloaded, a cached entry is cleared, and the browser is sent to the activation
 * page for that key.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Documentation;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
    [ModalPage]
    [LicenseNotRequired]
    [Tag("licensing")]
    [PageTitle("Add License Key")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageLicensingInformation)]
    [CanonicalUrl("/administration/licensing/license-key/add")]
    internal sealed class AddLicenseKeyPage : BuildMasterPage
    {
        public static string BuildUrl() => BuildMasterPage.BuildBaseUrl<AddLicenseKeyPage>();

        protected override void CreateChildControls()
        {
            // A limit of 36 equals the length of the sample format shown under the field:
            // 8+6+6+8+4 characters plus four dashes.
            var txtLicenseKey = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 36
            };

            // Stays hidden until a submitted key fails to parse.
            var ctlBadKey = new InfoBox
            {
                BoxType = InfoBoxType.Warning,
                Controls =
                {
                    new P("The specified license key is not valid.")
                },
                Visible = false
            };

            var btnAdd = new PostBackButtonLink("Add Key", () =>
            {
                try
                {
                    // Building the key object is the only format check here; any exception shows
                    // the warning and returns before anything is stored.
                    var key = new BuildMasterLicenseKey(txtLicenseKey.Text);
                }
                catch
                {
                    ctlBadKey.Visible = true;
                    return;
                }

                // Compares the raw text case-insensitively with each loaded key's string form; a
                // match closes the modal with false and writes nothing.
                if (LicensingInformation.Instance.Keys.Any(k => string.Equals(txtLicenseKey.Text, k.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    this.CloseModalWindow(false);
                    return;
                }

                // Store, then reload, then clear the cache, so that later reads see the new key
                // before the redirect to activation.
                DB.LicenseKeys_AddLicenseKey(txtLicenseKey.Text);
                LicensingInformation.ReadAndValidate();
                this.Context.Cache.Remove("inedobm_licensevalid");
                this.Response.Redirect(ActivateLicenseKeyPage.BuildUrl(txtLicenseKey.Text));
            });

            this.MainContent.Add(
                ctlBadKey,
                new SlimFormField(
                    "License key:",
                    txtLicenseKey,
                    new LiteralHtml("<p class=\"subLabel\">Format: 5208153R-YXYUYK-S1CUAC-NA3SM2V3-A8QW.</p>")
                ),
                new ActionButtonContainer(
                    btnAdd,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
