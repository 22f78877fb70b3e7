/*
 * Serves a pop-up form where an administrator enters a new license key. The click handler rejects
 * keys the key class can't parse and closes without changes for keys already stored. Otherwise it
 * stores the key, clears the cached license data and redirects to the activation page for that
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Routing;
using Privobex.BuildMaster.Web.Security;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Licensing
{    
    [LicenseNotRequired]
    [Tag("licensing")]
    [CanonicalUrl("/administration/licensing/license-key/add")]
    [AlternateUrl("/Administration/AddLicenseKey.aspx", RedirectType = RedirectType.Temporary)]
    sealed class AddLicenseKey : LegacyPopUpPageBase
    {
        public AddLicenseKey()
        {
            this.Title = "Add License Key";
        }

        /// <summary>
        /// Turned off so a key can be added while no valid license exists.
        /// </summary>
        public override bool PerformLicenseCheck
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only users allowed the server configuration task may add keys.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] 
                {
                    SecuredTasks.Admin_ServerConfiguration
                };
            }
        }

        public static string BuildUrl()
        {
            // The page takes no query arguments, so an empty argument array is passed.
            return BuildBaseUrl<AddLicenseKey>(new KeyValuePair<string, object>[0]);
        }

        protected override void CreateChildControls()
        {
            // MaxLength 36 matches the sample format shown below: 8+6+6+8+4 characters plus four
            // dashes make 36.
            var txtLicenseKey = new ValidatingTextBox { Width = 300, Required = true, MaxLength = 36 };

            var btnAddKey = new Button { Text = "Add Key", CssClass = "button" };

            var ctlBadKey = new InfoBox { 
                BoxType = InfoBox.InfoBoxTypes.Error, 
                Controls = { new P("The specified license key is not valid.")}, 
                Visible = false 
            };

            btnAddKey.Click += (a, b) =>
            {
                try
                {
                    // Used only as a parse check. Any exception from constructing the key shows
                    // the error box and stops the handler before anything is stored.
                    new BuildMasterLicenseKey(txtLicenseKey.Text);
                }
                catch
                {
                    ctlBadKey.Visible = true;
                    return;
                }

                // The comparison ignores case, so a key differing only in letter case counts as
                // already stored; a duplicate closes the pop-up without storing anything.
                if (LicensingInformation.Instance.Keys.Any(k => string.Equals(txtLicenseKey.Text, k.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    CloseWindow(false);
                    return;
                }

                StoredProcs.LicenseKeys_AddLicenseKey(txtLicenseKey.Text).Execute();
                // Cleared before the redirect because the activation page requires the key to
                // appear in LicensingInformation.Instance.Keys.
                LicensingInformation.InvalidateCache();
                this.Context.Cache.Remove("inedobm_licensevalid");

                // The key goes straight into the activation URL, so activation starts right after
                // adding.
                this.Response.Redirect(Activate.BuildUrl(txtLicenseKey.Text));
            };

            this.MainContent.Add(
                ctlBadKey,
                new FormFieldGroup(
                    "License Key",
                    "You can request a free or trial key at my.vendor.example.",
                    true,
                    new StandardFormField(
                        string.Empty,
                        txtLicenseKey,
                        new LiteralControl("<p class=\"subLabel\">Format: 5208153R-YXYUYK-S1CUAC-NA3SM2V3-A8QW.</p>")
                    )
                ),
                new ActionButtonContainer(
                    btnAddKey,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
