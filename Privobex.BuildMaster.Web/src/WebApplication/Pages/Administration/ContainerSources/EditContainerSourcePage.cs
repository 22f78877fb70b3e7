/*
 * Serves one modal form for both creating and editing a container source. A missing
 * ContainerSourceId means create, and a present one prefills the fields from the stored source. On
 * save, CreateOrUpdate gets that id, so null inserts and a value updates. The credentials list
 * holds only credentials whose type alias is in the allowed set. The "create..." link opens the
 * credential type picker with the same alias filter, and that picker returns here afterwards.
 * After a save the page goes to ReturnUrl only when IsLocalUrl accepts it, otherwise it closes the
 * modal; any exception is shown in the error box instead.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.Web.Controls.SimpleHtml;

using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ContainerSources
{
    [CanonicalUrl("/administration/container-sources/edit")]
    [ModalPage]
    [PageTitle("Create Container Source")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminGeneral)]
    internal sealed class EditContainerSourcePage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ContainerSourceId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        public static string BuildUrl(int? containerSourceId = null, string returnUrl = null)
        {
            return HttpArgumentProvider.BuildUrl<EditContainerSourcePage>(
                Arg("ContainerSourceId", containerSourceId),
                Arg("ReturnUrl", returnUrl)
            );
        }

        protected override void CreateChildControls()
        {
            // With no id, or an id that matches nothing, source is null, so the fields stay blank
            // and the page title stays "Create Container Source".
            var source = DB.ContainerSources_GetContainerSource(this.ContainerSourceId, null);
            if (source != null)
            {
                this.Title = "Edit Container Source";
            }

            var ctlError = new InfoBox("There were errors saving the container source:")
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            var txtRegistryUrl = new ValidatingTextBox()
            {
                Required = true,
                MaxLength = 255,
                Text = source?.Registry_Url
            };
            var txtName = new ValidatingTextBox()
            {
                Required = true,
                MaxLength = 50,
                Text = source?.ContainerSource_Name
            };

            // Maps each allowed credential type's script alias to its display name, read from
            // attributes; the only allowed type is UsernamePasswordCredentials. The keys filter
            // the dropdown and the "create..." link, and the values label each item.
            var validCredentialAliases = new[] { typeof(UsernamePasswordCredentials) }
                .Select(t => new { type = t, aliasAttr = t.GetCustomAttribute<ScriptAliasAttribute>() })
                .Select(a => new { a.type, a.aliasAttr, displayNameAttr = a.type.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>() })
                .Select(a => new { a.aliasAttr.Alias, a.displayNameAttr.DisplayName })
                .ToDictionary(a => a.Alias, a => a.DisplayName);

            var credentials = DB.Credentials_GetCredentials();

            // Keeps only stored credentials whose type name is an allowed alias, sorted by name;
            // the item whose name equals the source's current credential starts selected.
            var ddlCredentials = new SelectList(
                from c in credentials
                where validCredentialAliases.ContainsKey(c.CredentialType_Name)
                orderby c.Credential_Name
                select new SelectListItem(
                    c.Credential_Name,
                    c.Credential_Name,
                    source?.Credential_Name == c.Credential_Name,
                    validCredentialAliases[c.CredentialType_Name]
                )
            );
            // Added after the sorted items, so it is listed last; its empty value is what gets
            // saved when the user picks no credential.
            ddlCredentials.Items.Add(new SelectListItem("(anonymous)", ""));

            var btnSave = new PostBackButtonLink(
                "Save Container Source",
                () =>
                {
                    try
                    {
                        DB.ContainerSources_CreateOrUpdateContainerSource(
                            txtRegistryUrl.Text,
                            txtName.Text,
                            ddlCredentials.SelectedValue,
                            this.ContainerSourceId
                        );
                        // ReturnUrl comes from the query string, so it is only followed when
                        // IsLocalUrl accepts it; otherwise the modal simply closes.
                        if (IsLocalUrl(this.ReturnUrl))
                        {
                            this.RedirectAndCompleteRequest(this.ReturnUrl);
                        }
                        else
                        {
                            this.CloseModalWindow();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each failed save adds the exception message as another paragraph and
                        // shows the box, while the form stays on the page for another try.
                        ctlError.Controls.Add(new P(ex.Message));
                        ctlError.Visible = true;
                    }
                }
            );
            
            this.MainContent.Add(
                ctlError,
                new SlimFormField("Registry URL:", txtRegistryUrl),
                new SlimFormField("Display name:", txtName),
                new SlimFormField("Credentials:", new Div(ddlCredentials) { Style = "width: 80%; display: inline-block;" }, " ", new A(SelectCredentialTypePage.BuildUrl(returnUrl: BuildUrl(source?.ContainerSource_Id), credentialAliasFilter: validCredentialAliases.Keys.ToArray()), "create...")),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink() { InnerText = "Cancel" }
                )
            );
        }

        /// <summary>
        /// Accepts only paths rooted on this site. For example, "~/builds" gives start 1, url[1] is
        /// '/' and url[2] is 'b', so true. "//host/x" gives start 0 and url[1] is '/', so false.
        /// "/" alone has length 1, which equals start+1, so true.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            // Rejects null, empty, and any URL with control or whitespace characters before any
            // index is read.
            if (string.IsNullOrEmpty(url) || url.Any(c => char.IsControl(c) || char.IsWhiteSpace(c)))
                return false;

            int start = url.StartsWith("~/", StringComparison.Ordinal) ? 1 : 0;
            if (url[start] != '/')
                return false;

            // A second slash or backslash after the leading one would make a host-relative URL, so
            // either one makes the URL not local.
            return url.Length == start + 1 || (url[start + 1] != '/' && url[start + 1] != '\\');
        }
    }
}
