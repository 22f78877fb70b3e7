/*
 * Shows a pop-up that confirms and then deletes one stored license key, named by the Key
 * query-string argument. The page renders a warning and two buttons. Only the Delete Key postback
 * touches data: it runs the delete stored procedure, clears two licensing caches, then closes the
 * window and points it at the licensing overview. The license details page opens this pop-up
 * through BuildUrl with the same key text.
 */
using System.Collections.Generic;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Licensing;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Licensing
{
    [LicenseNotRequired]
    [Tag("licensing")]
    [CanonicalUrl("/administration/licensing/license-key/delete")]
    [AlternateUrl("/Administration/Licensing/DeleteLicenseKey.aspx", RedirectType = RedirectType.Temporary)]
    internal sealed class DeleteLicenseKey : LegacyPopUpPageBase
    {
        public DeleteLicenseKey()
        {
            this.Title = "Delete License Key";
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ManageLicenses };
            }
        }

        /// <summary>
        /// Puts the key text into the Key argument, which the QueryStringArgument property below
        /// reads back when the pop-up loads.
        /// </summary>
        public static string BuildUrl(string key)
        {
            return BuildBaseUrl<DeleteLicenseKey>(Arg("Key", key));
        }

        [QueryStringArgument]
        public string Key { get; set; }

        protected override void CreateChildControls()
        {
            var deleteButton = new PostBackButtonLink { InnerText = "Delete Key" };
            // The delete runs only inside this click handler, so opening the pop-up without
            // pressing Delete Key removes nothing.
            deleteButton.Click += delegate
            {
                StoredProcs.LicenseKeys_DeleteLicenseKey(this.Key).ExecuteNonQuery();
                // Both cache clears come after the delete, so later licensing lookups do not reuse
                // values computed while the key still existed.
                LicensingInformation.InvalidateCache();
                Context.Cache.Remove("inedobm_licensevalid");
                // Closing the pop-up hands over the overview URL as the place the window goes
                // next.
                this.CloseWindow(LicensingOverviewPage.BuildUrl());
            };

            this.MainContent.Add(
                new InfoBox(InfoBox.InfoBoxTypes.Warning,
                    new P("Deleting a license key may cause some features of BuildMaster to " +
                    "stop working. Are you sure you want to delete this license key?"),
                    new P("You can always find the license key again by logging into the " +
                    "https://portal.vendor.example website using the email address used to " +
                    "sign up for the license key.")
                ),
                new ActionButtonContainer(deleteButton, new CloseModalButtonLink())
            );
        }
    }
}
