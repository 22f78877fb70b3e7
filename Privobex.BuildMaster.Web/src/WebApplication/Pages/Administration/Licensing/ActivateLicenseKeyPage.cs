/*
 * Three admin pages manage license keys stored in the database: activating one, deleting one, and
 * showing its details. The details page reads a key row from the database and links to the
 * activation and delete modals, passing the key through the Key query-string argument each page's
 * BuildUrl sets. The activation page first checks that the key is among the loaded licensing keys
 * and can be parsed. It then renders a doc-ready script call that is given the client IDs and an
 * AJAX URL bound to ActivateLicense, which posts the key and machine UID to the configured
 * integration URL and stores a valid returned activation code. It also offers a hidden
 * manual-activation panel where a pasted code is validated and saved. Activation and deletion both
 * remove the cached "inedobm_licensevalid" entry so that a changed license state is seen
 * immediately.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Licensing;
using Privobex.Serialization;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.TabControls;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing
{
#pragma warning disable 1591 // no documentation warnings

    [Tag("licensing")]
    [ModalPage]
    [PageTitle("Activate BuildMaster")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    [LicenseNotRequired]
    [CanonicalUrl("/administration/licensing/license-key/activate")]
    internal sealed class ActivateLicenseKeyPage : BuildMasterPage
    {
        /// <summary>
        /// The key goes into the "Key" argument, which the [QueryStringArgument] Key property below
        /// reads back when the page loads.
        /// </summary>
        public static string BuildUrl(string key) => HttpArgumentProvider.BuildUrl<ActivateLicenseKeyPage>(
            Arg("Key", key)
        );

        [QueryStringArgument]
        public string Key { get; set; }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new H2("Let's Activate BuildMaster!"));
            try
            {
                // The key is matched case-insensitively against the string form of each loaded
                // key, so an unknown or null Key throws here and ends in the catch below.
                var exists = Privobex.BuildMaster.Licensing.LicensingInformation.Instance.Keys.Any(
                    k => string.Equals(k.ToString(), this.Key, StringComparison.OrdinalIgnoreCase)
                );
                if (!exists) throw new ArgumentException("Invalid license key.");

                // The constructed key is discarded; it is built only so that a key the constructor
                // rejects ends in the same catch as an unknown one.
                new BuildMasterLicenseKey(this.Key);
            }
            catch
            {
                // The bare catch handles every failure above the same way: it shows an error box
                // with a close button and returns before any activation controls are built.
                this.MainContent.Add(
                    InfoBox.Error(new H2("License Key Error"), new P("Before activating BuildMaster, you must first have a valid license key."),
                    new CloseModalButtonLink()));
                
                return;
            }

            // The close button and the manual panel start hidden with display:none. Their client
            // IDs, together with the status span's ID, are handed to the init script below.
            var divActivate = new Div() { ID = "divActivate", Style = "margin-bottom: 5px;" };
            var btnCloseWindow = new CloseModalButtonLink { InnerText = "Close", ID = "btnCloseWindow", TriggerRefresh = true };
            ((Element)btnCloseWindow).Style = "display: none;";
            var ctlManualActivation = new Div() { ID = "divManualActivation", Style = "display: none;" };
            var ctlActivationStatus = new Span() { ID = "ctlActivationStatus" };

            this.IncludeClientResource(this.GetSideBySideJavaScriptResource());

            divActivate.Controls.Add(
                ctlActivationStatus,
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Writes a jQuery doc-ready call to ActivateLicenseKeyPage.Init with one JSON
                    // argument. The cast to Func<string, object> turns the ActivateLicense method
                    // group into a delegate, so Ajax.GetUrl can build the URL for that AJAX
                    // method.
                    w.Write("ActivateLicenseKeyPage.Init(");
                    JavaScript.WriteJson(w, new
                    {
                        statusId = ctlActivationStatus.ClientID,
                        panelId = ctlManualActivation.ClientID,
                        closeId = btnCloseWindow.ClientID,
                        ajaxUrl = Ajax.GetUrl((Func<string, object>)ActivateLicense),
                        licenseKey = this.Key,
                        hostName = ParseIntegrationUrlHost()
                    });
                    w.Write(");");
                }),
                new ActionButtonContainer(btnCloseWindow)
            );

            // Multi-line box where the activation code from step 4 of the manual panel is pasted.
            var txtActivationCode = new ValidatingTextBox { Width = 300, Height = 100, TextMode = TextBoxMode.MultiLine };
            txtActivationCode.Style[HtmlTextWriterStyle.FontSize] = "11px";

            var btnSave = new PostBackButtonLink("Save Activation Code",
                () =>
                {
                    // The pasted code is trimmed and checked against this key and the local
                    // machine UID. Only when the check passes is the code stored and the modal
                    // closed with true; on failure the handler does nothing further.
                    var activationCode = txtActivationCode.Text.Trim();
                    if (LicenseValidator.ValidateActivationCode(activationCode, this.Key, LicenseValidator.MachineUID))
                    {
                        DB.LicenseKeys_ActivateLicenseKey(this.Key, activationCode);
                        this.CloseModalWindow(true);
                    }
                }
            );

            // Five-step manual activation table. The key and the machine UID are
            // HTML-attribute-encoded into read-only inputs that select their whole text on click,
            // so they can be copied.
            ctlManualActivation.Controls.Add(
                new StyledTable(
                new StyledTableHeaderRow(new StyledTableHeaderCell("Manual Activation Required") { ColumnSpan = 2 }),
                new StyledTableRow(
                    new StyledTableCell(new B("Step 1")) { Style = "width: 70px;" },
                    new P { InnerHtml = "Log in to <a target=\"_blank\" href=\"https://portal.vendor.example/?utm_source=buildmaster&utm_medium=activationlink&utm_campaign=bminternal5\">portal.vendor.example</a> and click the Manually Activate License Key button." }
                ),
                new StyledTableRow(
                    new B("Step 2"),
                    new StyledTableCell
                    {
                        InnerHtml =
                            $"<p>Paste this license key into the license key field:</p>" +
                            $"<p><input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{HttpUtility.HtmlAttributeEncode(this.Key)}\" readonly=\"readonly\" onclick=\"$(this).select();\" /></p>"
                    }
                ),
                new StyledTableRow(
                    new B("Step 3"),
                    new StyledTableCell
                    {
                        InnerHtml =
                            $"<p>Paste this machine UID into the machine UID field:</p>" +
                            $"<p><input type=\"text\" style=\"width:300px;font-size:11px;\" value=\"{HttpUtility.HtmlAttributeEncode(LicenseValidator.MachineUID)}\" readonly=\"readonly\" onclick=\"$(this).select();\" /></p>"
                    }
                ),
                new StyledTableRow(
                    new B("Step 4"),
                    new StyledTableCell(
                    new P("Click the Get Activation Code button and paste the resulting code here:"),
                    txtActivationCode
                    )
                ),
                new StyledTableRow(
                    new B("Step 5"),
                    new StyledTableCell(
                    new P("Click the save button below:"),
                    btnSave
                    )
                )
                )
            );

            // Both containers are always added once the key check has passed; the manual panel
            // stays styled hidden at render time.
            this.MainContent.Add(
                divActivate,
                ctlManualActivation
            );
        }

        private static string ParseIntegrationUrlHost()
        {
            try
            {
                var uri = new Uri(BuildMasterConfig.System.IntegrationUrl, UriKind.Absolute);
                return uri.Host;
            }
            catch
            {
                return "vendor.example";
            }
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [LicenseNotRequired]
        private static object ActivateLicense(string key)
        {
            try
            {
                var parms = new System.Collections.Specialized.NameValueCollection();
                parms.Add("licenseKey", key);
                parms.Add("machineUID", LicenseValidator.MachineUID);

                var webClient = new PrivobexDotComWebClient { Timeout = 10000 };
                byte[] resp = webClient.UploadValues(BuildMasterConfig.System.IntegrationUrl.TrimEnd('/') + "/activate", parms);
                var activationCode = Encoding.Default.GetString(resp);

                /* cache invalidation is not automatic, and we want the changes to be
                 * reflected immediately at the log-in page, so remove the cached value */
                HttpContext.Current.Cache.Remove("inedobm_licensevalid");

                // The code is stored only when this two-argument validation passes. After that,
                // Validate runs on a freshly parsed key whatever the result, so an exception there
                // or from the upload skips the success object and returns the failure object
                // instead.
                if (LicenseValidator.ValidateActivationCode(activationCode, key))
                    DB.LicenseKeys_ActivateLicenseKey(key, activationCode);

                LicenseValidator.Validate(new BuildMasterLicenseKey(key), activationCode, true);

                return new { success = true, message = "Your license key has been successfully validated!" };
            }
            catch (Exception ex)
            {
                // Any failure is logged as a warning with its stack trace, and only the exception
                // message is returned to the client as the failure text.
                Logger.Log(MessageLevel.Warning, "Activation failed: " + ex.Message, "Licensing", ex.StackTrace);
                return new { success = false, message = ex.Message };
            }
        }
    }

    /// <summary>
    /// Modal confirmation page that deletes the key given by its Key query-string argument.
    /// </summary>
    [Tag("licensing")]
    [ModalPage]
    [PageTitle("Delete License Key")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    [LicenseNotRequired]
    [CanonicalUrl("/administration/licensing/license-key/delete")]
    internal sealed class DeleteLicenseKeyPage : BuildMasterPage
    {
        public static string BuildUrl(string key) => HttpArgumentProvider.BuildUrl<DeleteLicenseKeyPage>(
            Arg("Key", key)
        );

        [QueryStringArgument]
        public string Key { get; set; }

        protected override void CreateChildControls()
        {
            var btnDelete = new PostBackButtonLink { InnerText = "Delete Key", Class = "button solid red" };
            // The order matters. The database row is removed first, then the licensing information
            // is read and validated again so it no longer holds the deleted key. The cached
            // validity is cleared after that, and the modal closes by sending the opener to the
            // licensing overview.
            btnDelete.Click += (s, e) =>
            {
                DB.LicenseKeys_DeleteLicenseKey(this.Key);
                Privobex.BuildMaster.Licensing.LicensingInformation.ReadAndValidate();

                // must be invalidated so that this change takes effect immediately
                Context.Cache.Remove("inedobm_licensevalid");

                this.CloseModalWindow(LicensingOverviewPage.BuildUrl());
            };

            // Warning text followed by the red delete button and a plain close button.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Warning,
                new P("Deleting a license key may cause some features of BuildMaster to stop working. Are you sure you want to delete this license key?"),
                new P("You can always find the license key again by logging into the https://portal.vendor.example website using the email address used to sign up for the license key.")
                ),
                new ActionButtonContainer(
                btnDelete,
                new CloseModalButtonLink()
                )
            );
        }
    }

    /// <summary>
    /// Full page, not a modal, that lists one stored key and offers to activate or delete it.
    /// </summary>
    [Tag("licensing")]
    [PageTitle("License Key Details")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageUsers)]
    [LicenseNotRequired]
    [CanonicalUrl("/administration/licensing/license-key")]
    internal sealed class LicenseKeyDetailsPage : BuildMasterPage
    {
        [QueryStringArgument]
        public string Key { get; set; }

        public static string BuildUrl(string key) => HttpArgumentProvider.BuildUrl<LicenseKeyDetailsPage>(
            Arg("Key", key)
        );

        protected override void CreateChildControls()
        {
            // The key is looked up case-insensitively among the stored rows. An unknown key throws
            // an ArgumentException that this method does not catch.
            var licenseKey = DB.LicenseKeys_GetLicenseKeys().FirstOrDefault(
                k => string.Equals(k.LicenseKey_Text, this.Key, StringComparison.OrdinalIgnoreCase)
            );
            if (licenseKey == null) throw new ArgumentException("Invalid license key.");

            BuildMasterLicenseKey keyDetails;
            // If the stored text cannot be parsed, keyDetails stays null. The Users and Granted
            // Features rows are then skipped, and GetLicenseTypeSlim receives null.
            try
            {
                keyDetails = new BuildMasterLicenseKey(licenseKey.LicenseKey_Text);
            }
            catch
            {
                keyDetails = null;
            }
            var ctlDetails = new StyledTable();
            ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Key" }).AddCell(licenseKey.LicenseKey_Text);
            ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Type" }).AddCell(
                LicensingOverviewPage.GetLicenseTypeSlim(keyDetails)
            );
            if (keyDetails != null)
            {
                // A MaxUsers of int.MaxValue is shown as "unlimited"; any other value is shown as
                // its number.
                ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Users" }).AddCell(keyDetails.MaxUsers == int.MaxValue ? "unlimited" : keyDetails.MaxUsers.ToString());

                // The Granted Features row appears only when the feature list is neither null nor
                // empty.
                if (!string.IsNullOrEmpty(GetGrantedFeatureList(keyDetails)))
                    ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Granted Features" }).AddCell(GetGrantedFeatureList(keyDetails) ?? "none");
            }

            ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Added By" }).AddCell(
                $"{licenseKey.AddedBy_User_Name} on {WUtil.FormatUtcDateTime(licenseKey.AddedOn_Date)}"
            );

            // A non-empty stored activation code counts as activated. The activating user shows as
            // "(auto)" when no user name is recorded, and the code is shown in a read-only
            // textarea that selects its text on click.
            if (!string.IsNullOrEmpty(licenseKey.ActivationCode_Text))
            {
                ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Activated By" }).AddCell(
                    $"{licenseKey.ActivatedBy_User_Name ?? "(auto)"} on {WUtil.FormatUtcDateTime(licenseKey.ActivatedOn_Date)}"
                );
                var codeRow = ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Activation Code" });
                var txtActivationCode = new Element("textarea");
                txtActivationCode.Attributes.Add("readonly", "readonly");
                txtActivationCode.Attributes.Add("onclick", @"$(this).select();");
                txtActivationCode.Style = "width:675px;height:200px;font-size:11px;";
                txtActivationCode.InnerText = licenseKey.ActivationCode_Text;
                codeRow.AddCell(txtActivationCode);
            }
            else
            {
                // Unactivated keys get an "Activate Now" button that opens the activation modal;
                // its UpdateOnClose is set to the details table.
                ctlDetails.AddRow().AddCell(new Element("strong") { InnerText = "Activation Code" }).AddCell(
                        new Element("em") { InnerText = "Not Activated " },
                        new OpenModalButtonLink
                        {
                            InnerText = "Activate Now",
                            Href = ActivateLicenseKeyPage.BuildUrl(this.Key),
                            UpdateOnClose = ctlDetails
                        }
                );
            }

            // The delete button opens the delete modal at height 300, and its cell spans both
            // columns.
            ctlDetails.AddRow().AddCell(
                new OpenModalButtonLink { Href = DeleteLicenseKeyPage.BuildUrl(this.Key), InnerText = "Delete Key", ModalHeight = 300, Class = "button solid red" }
            ).ColSpanLastCell(2);

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    {"Admin", AdministrationOverviewPage.BuildUrl() },
                    {"Licensing & Activation", LicensingOverviewPage.BuildUrl() },
                    "License Key Details"
                },
                new ContentContainer(new TitledContainer("License Key Details", ctlDetails))
            );
        }
        /// <summary>
        /// Returns null for Unknown and Professional license types. It also returns null when every
        /// public property is a readable bool other than IsEnabled, which includes a type with no
        /// public properties at all.
        /// </summary>
        private static string GetGrantedFeatureList(BuildMasterLicenseKey key)
        {
            switch (key.LicenseType)
            {
                case BuildMasterLicenseType.Unknown:
                case BuildMasterLicenseType.Professional:
                    return null;
            }

            if (key.GetType().GetProperties().All(p => p.CanRead && p.PropertyType == typeof(bool) && p.Name != nameof(BuildMasterLicenseKey.IsEnabled)))
                return null;

            // Collects the names of readable bool properties, other than IsEnabled, whose value on
            // this key is true, removes duplicate names and sorts them. For example, A=true,
            // B=false and C=true give "A, C". If none are true the result is an empty string,
            // which the caller treats as no row.
            var s = key.GetType().GetProperties()
                .Where(p => p.CanRead && p.PropertyType == typeof(bool) && p.Name != nameof(BuildMasterLicenseKey.IsEnabled))
                .Where(p => (bool)p.GetValue(key, null))
                .Select(p => p.Name)
                .Distinct()
                .OrderBy(n => n);

            return string.Join(", ", s.ToArray());
        }
    }
#pragma warning restore 1591
}
