/*
 * Renders a details page for one stored license key, chosen by the Key query-string argument. It
 * loads all stored keys, picks the first whose text matches case-insensitively, and tries to parse
 * that text into a BuildMasterLicenseKey. If parsing fails, the type shows as Invalid and the
 * user-limit and feature rows are skipped. The rest of the table comes from the stored row: who
 * added the key, its activation state, and links that open the Activate and DeleteLicenseKey
 * pop-ups with the same Key.
 */
using System;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Licensing;
using Privobex.Licensing;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Licensing
{
    [LicenseNotRequired]
    [Tag("licensing")]
    [CanonicalUrl("/administration/licensing/license-key")]
    [AlternateUrl("/Administration/Licensing/LicenseKey.aspx", RedirectType = RedirectType.Temporary)]
    internal sealed class LicenseKey : LegacyPageBase
    {
        public LicenseKey()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "License Key Details";
        }

        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ManageLicenses };
            }
        }

        public static string BuildUrl(string key)
        {
            return BuildBaseUrl<LicenseKey>(Arg("Key", key));
        }

        [QueryStringArgument]
        public string Key { get; set; }

        protected override void CreateChildControls()
        {
            // The whole key list is read and filtered in memory; with OrdinalIgnoreCase, a Key in
            // a different letter case still matches.
            var k = StoredProcs.LicenseKeys_GetLicenseKeys().Execute().FirstOrDefault(a => string.Equals(a.LicenseKey_Text, this.Key, StringComparison.OrdinalIgnoreCase));
            // A missing or unknown Key stops rendering with an ArgumentException instead of
            // drawing an empty table.
            if (k == null)
                throw new ArgumentException("Invalid license key.");

            BuildMasterLicenseKey key;
            // Any parse exception is swallowed, and the null key then drives the Invalid type and
            // the skipped rows below.
            try { key = new BuildMasterLicenseKey(k.LicenseKey_Text); }
            catch { key = null; }
            
            var table = new StyledTable();
            table.AddHeaderRow().AddHeaderCell("License Key").ColSpanLastCell(2);
            table.AddRow().AddCell(new Element("strong") { InnerText = "Key" }).AddCell(k.LicenseKey_Text);
            table.AddRow().AddCell(new Element("strong") { InnerText = "Type" }).AddCell(key != null ? key.LicenseType.ToString() : "Invalid");
            if (key != null)
            {
                // Separate Full Users and Limited Users rows appear when approval or limited seats
                // are above zero; otherwise a single Users row shows the full-user count.
                // int.MaxValue displays as unlimited, so a value of 5 shows "5" and int.MaxValue
                // shows "unlimited".
                if (key.MaxApprovalUsers > 0 || key.MaxLimitedUsers > 0)
                {
                    table.AddRow().AddCell(new Element("strong") { InnerText = "Full Users" }).AddCell(key.MaxFullUsers == int.MaxValue ? "unlimited" : key.MaxFullUsers.ToString());
                    table.AddRow().AddCell(new Element("strong") { InnerText = "Limited Users" }).AddCell(key.MaxLimitedUsers == int.MaxValue ? "unlimited" : key.MaxLimitedUsers.ToString());
                }
                else
                {
                    table.AddRow().AddCell(new Element("strong") { InnerText = "Users" }).AddCell(key.MaxFullUsers == int.MaxValue ? "unlimited" : key.MaxFullUsers.ToString());
                }

                // The feature list is computed here and again on the next line; a null or empty
                // result leaves the row out.
                if (!string.IsNullOrEmpty(GetGrantedFeatureList(key)))
                {
                    table.AddRow().AddCell(new Element("strong") { InnerText = "Granted Features" }).AddCell(GetGrantedFeatureList(key) ?? "none");
                }
            }
            table.AddRow().AddCell(new Element("strong") { InnerText = "Added By" }).AddCell(string.Format("{0} on {1}", k.AddedBy_User_Name, WUtil.FormatUtcDateTime(k.AddedOn_Date, DateTimeFormat.LongDateTime)));
            // A non-empty activation code marks the key as activated, and a null activating user
            // name is shown as "(auto)".
            if (!string.IsNullOrEmpty(k.ActivationCode_Text))
            {
                table.AddRow().AddCell(new Element("strong") { InnerText = "Activated By" }).AddCell(string.Format("{0} on {1}", k.ActivatedBy_User_Name ?? "(auto)", WUtil.FormatUtcDateTime(k.ActivatedOn_Date, DateTimeFormat.LongDateTime)));
                // The code sits in a read-only textarea whose click handler selects all of its
                // text.
                table.AddRow().AddCell(new Element("strong") { InnerText = "Activation Code" }).AddCell(new Element("textarea") { Attributes = { { "readonly", "readonly" }, { "onclick", "$(this).select();" } }, Style = "width:675px;height:200px;font-size:11px;", InnerText = k.ActivationCode_Text });
            }
            else
            {
                // Without a code, the row shows "Not Activated" and a modal link to Activate for
                // this Key, with UpdateOnClose pointing at this table.
                table.AddRow().AddCell(new Element("strong") { InnerText = "Activation Code" }).AddCell(new Element("em") { InnerText = "Not Activated " }, (new OpenModalButtonLink { InnerText = "Activate Now", Href = Activate.BuildUrl(this.Key), UpdateOnClose = table }));
            }

            // The delete link spans both columns and opens the DeleteLicenseKey pop-up at a modal
            // height of 300.
            table.AddRow().AddCell(new OpenModalButtonLink { Href = DeleteLicenseKey.BuildUrl(this.Key), InnerText = "Delete Key", ModalHeight = 300 }).ColSpanLastCell(2);

            this.MainContent.Add(
                new Breadcrumb
                {
                    {"Admin", AdministrationOverviewPage.BuildUrl()},
                    {"Licensing & Activation", LicensingOverviewPage.BuildUrl()},
                    {"License Key Details", null}
                },
                new PageHeading { Title = this.Title },
                table
            );
        }

        /// <summary>
        /// Builds the feature list by reflection: it takes the key's readable bool properties other
        /// than IsEnabled and keeps those whose value is true. The names are joined with ", " in
        /// sorted order, so if properties named B and A are true, the result is "A, B". Enterprise
        /// and BasicEnterprise keys return null, so no feature row is drawn for them.
        /// </summary>
        private static string GetGrantedFeatureList(BuildMasterLicenseKey key)
        {
            if (key.LicenseType == BuildMasterLicenseType.Enterprise || key.LicenseType == BuildMasterLicenseType.BasicEnterprise)
                return null;

            // Returns null when every public property of the key type passes the same bool filter
            // used below.
            if (key.GetType().GetProperties().All(p => p.CanRead && p.PropertyType == typeof(bool) && p.Name != "IsEnabled"))
                return null;

            var names = key.GetType().GetProperties()
                .Where(p => p.CanRead && p.PropertyType == typeof(bool) && p.Name != "IsEnabled")
                .Where(p => (bool)p.GetValue(key, null)).Select(p => p.Name).Distinct().OrderBy(n => n).ToArray();

            // If no property is true, the empty array joins to an empty string, and the caller
            // skips the row for it just as for null.
            return string.Join(", ", names);
        }
    }
}
