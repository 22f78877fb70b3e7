/*
 * Shows a modal form that creates a package source or edits an existing one. On postback it saves
 * feed URL, name, credential and type through PackageSources_CreateOrUpdatePackageSource, then
 * redirects or closes. An empty display name is inferred from an "upack/<name>" segment in the
 * feed URL. The credential list holds only global credentials that are username/password, or
 * product credentials whose deserialized flags include ProGet, plus an "(anonymous)" entry. Save
 * errors are caught and shown in an error box at the top of the form instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.Extensibility.Credentials;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.PackageSources
{
    [CanonicalUrl("/administration/package-sources/edit")]
    [PageTitle("Create Package Source")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManagePackageSources)]
    [ModalPage]
    internal sealed class EditPackageSourcePage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? PackageSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        public static string BuildUrl(int? PackageSourceId = null, string returnUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<EditPackageSourcePage>(Arg("PackageSourceId", PackageSourceId), Arg("ReturnUrl", returnUrl));
        }

        protected override void CreateChildControls()
        {
            // When a row comes back, the page is in edit mode and only the title changes;
            // otherwise the "Create Package Source" title from the attribute stays and the form
            // starts empty through the null-conditional reads below.
            var source = DB.PackageSources_GetPackageSource(this.PackageSourceId);
            if (source != null)
                this.Title = "Edit Package Source";

            var ctlError = new InfoBox("There were errors saving the package source:")
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            var txtFeedUrl = new ValidatingTextBox
            {
                Required = true,
                MaxLength = 255,
                Text = source?.Feed_Url
            };

            var txtName = new ValidatingTextBox
            {
                Required = false,
                MaxLength = 50,
                DefaultText = "Infer from feed URL",
                Text = source?.PackageSource_Name
            };

            var ddlType = new SelectList(new[] {
                new SelectListItem("Universal", PackageSourceTypes.Universal),
                new SelectListItem("NuGet", PackageSourceTypes.NuGet)
            });
            // A new source, or one whose stored type code is null, starts as Universal.
            ddlType.SelectedValue = source?.PackageSourceType_Code ?? PackageSourceTypes.Universal;

            // The keys serve as display labels for the credential list and as the credential types
            // offered by the "create..." link. The filter below admits only these two exact names,
            // so the indexer lookup in Select always finds a key.
            var friendlyTypeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["PrivobexProduct"] = "Privobex Product (ProGet)",
                ["UsernamePassword"] = "Username & Password"
            };

            // Keeps only credentials with neither an application nor an environment, sorted by
            // name; an item is preselected when its name equals the source's stored credential
            // name.
            var ddlCredentials = new SelectList(
                DB.Credentials_GetCredentials()
                    .Where(c => c.Application_Id == null && c.Environment_Id == null)
                    .Where(c => c.CredentialType_Name == "UsernamePassword" || (c.CredentialType_Name == "PrivobexProduct" && HasProGetProducts(c.Configuration_Xml)))
                    .OrderBy(c => c.Credential_Name)
                    .Select(c => new SelectListItem(c.Credential_Name, c.Credential_Name, source?.Credential_Name == c.Credential_Name, friendlyTypeNames[c.CredentialType_Name]))
            );
            // The anonymous option carries an empty value and is appended last. It is selected
            // when no credential matched, for example for a new source or when the stored
            // credential was filtered out.
            ddlCredentials.Items.Add(new SelectListItem("(anonymous)", ""));
            if (!ddlCredentials.Items.Any(i => i.Selected))
                ddlCredentials.SelectedValue = "";

            var b = new PostBackButtonLink(
                "Save Package Source",
                () =>
                {
                    try
                    {
                        var name = ResolvePackageSourceName(txtName.Text.Trim(), txtFeedUrl.Text);
                        if (string.IsNullOrEmpty(name))
                            throw new InvalidOperationException("Name could not be inferred from the URL; please supply a unique name.");

                        // The possibly null PackageSourceId is passed through as given, and the
                        // anonymous choice is passed as an empty string credential name.
                        DB.PackageSources_CreateOrUpdatePackageSource(
                            txtFeedUrl.Text.Trim(),
                            name,
                            ddlCredentials.SelectedValue,
                            ddlType.SelectedValue,
                            this.PackageSourceId
                        );

                        // ReturnUrl is followed only when IsLocalUrl accepts it; any other value
                        // falls back to closing the modal.
                        if (this.ReturnUrl != null && IsLocalUrl(this.ReturnUrl))
                            this.RedirectAndCompleteRequest(this.ReturnUrl);
                        else
                            this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is appended as a paragraph, and the box is
                        // made visible so the form is shown again with the error.
                        ctlError.Controls.Add(new Privobex.Web.Controls.SimpleHtml.P(ex.Message));
                        ctlError.Visible = true;
                    }
                }
            );

            this.MainContent.Add(
                ctlError,
                new SlimFormField("Feed URL:", txtFeedUrl),
                new SlimFormField("Display name:", txtName),
                new SlimFormField("Package type:", ddlType),
                new SlimFormField("Credentials:",
                    new Div(ddlCredentials) { Style = "width: 80%; display: inline-block;" },
                    " ",
                    new A(SelectCredentialTypePage.BuildUrl(null, null, BuildUrl(source?.PackageSource_Id), friendlyTypeNames.Keys.ToArray()), "create...")
                ),
                new ActionButtonContainer(
                    b,
                    new CloseModalButtonLink { InnerText = "Cancel" }
                )
            );
        }

        private static bool IsLocalUrl(string url)
        {
            Uri relativeUri;
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Relative, out relativeUri))
                return false;

            var trimmed = url.Trim();
            return !trimmed.StartsWith("//", StringComparison.Ordinal)
                && !trimmed.StartsWith("/\\", StringComparison.Ordinal)
                && !trimmed.StartsWith("\\", StringComparison.Ordinal)
                && !trimmed.Any(char.IsControl);
        }

        /// <summary>
        /// An explicit non-blank name wins. Otherwise the first "upack/" segment of the URL is
        /// taken up to the next slash and unescaped. Null is returned when the URL is blank, has no
        /// such segment, or the segment is whitespace.
        /// </summary>
        private static string ResolvePackageSourceName(string name, string url)
        {
            if (!string.IsNullOrWhiteSpace(name))
                return name;

            if (string.IsNullOrWhiteSpace(url))
                return null;
            
            var match = Regex.Match(url, "upack/(?<1>[^/]+)/?");
            if (!match.Success)
                return null;
           
            var packageSourceName = match.Groups[1].Value;
            if (string.IsNullOrWhiteSpace(packageSourceName))
                return null;
            
            return Uri.UnescapeDataString(packageSourceName);
        }

        /// <summary>
        /// Returns false on any exception, including a failed cast to PrivobexProductCredentials or
        /// a null result from deserialization, so one malformed credential cannot break the list.
        /// </summary>
        internal static bool HasProGetProducts(string xml)
        {
            try
            {
                var creds = (PrivobexProductCredentials)Persistence.DeserializeFromPersistedObjectXml(xml);
                // Products is treated as a flags value; the result is true only when the ProGet
                // bit is set, whatever other bits are set.
                return (creds.Products & AuthorizedPrivobexProducts.ProGet) != 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
