/*
 * A modal form that creates a new API key or edits an existing one, chosen by the optional
 * ApiKeyId. On load it reads the stored key and deserializes its XML configuration to prefill the
 * text boxes and permission checkboxes. Saving builds a new ApiKey from the form, serializes it
 * back to XML, and stores it together with the key text and description. A blank key box receives
 * a random key from GenerateKey. Save errors are shown in the error box, and the modal stays open.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Privobex.BuildMaster.ApiKeys;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ApiKeys
{
    [CanonicalUrl("/administration/api-keys/edit")]
    [ModalPage]
    [PageTitle("Create API Key")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageApiKeys)]
    internal sealed class EditApiKeyPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The alphabet has 64 characters (26 + 26 + 10 + 2), which GenerateKey relies on for its
        /// modulo mapping.
        /// </summary>
        private const string KeyCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        [QueryStringArgument(IsOptional = true)]
        public int? ApiKeyId { get; set; }

        public static string BuildUrl(int? apiKeyId = null) => HttpArgumentProvider.BuildUrl<EditApiKeyPage>(Arg(nameof(ApiKeyId), apiKeyId));

        protected override void CreateChildControls()
        {
            var key = DB.ApiKeys_GetApiKey(this.ApiKeyId);
            // Configuration is only deserialized when a stored key was found; otherwise every
            // field below uses its empty or unchecked default.
            var keyConfiguration = key != null ? (ApiKey)Serialization.Persistence.DeserializeFromPersistedObjectXml(key.ApiKey_Configuration) : null;

            // The title only changes to "Edit API Key" when a stored configuration was loaded, so
            // an unknown id still shows "Create API Key".
            if (keyConfiguration != null)
                this.Title = "Edit API Key";

            var ctlError = new InfoBox("There were errors saving the API key:") { BoxType = InfoBoxType.Error, Visible = false };

            var txtKey = new ValidatingTextBox { MaxLength = 50, DefaultText = "Auto-generated", Text = key?.ApiKey_Text };
            var txtDescription = new ValidatingTextBox { TextMode = System.Web.UI.WebControls.TextBoxMode.MultiLine, Rows = 5, Text = key?.ApiKey_Description };
            var chkNative = new SimpleCheckBox { Text = "Grant access to Native API (i.e. SOAP & JSON APIs)", Checked = keyConfiguration?.AllowNativeApi ?? false };
            var chkViewInfrastructure = new SimpleCheckBox { Text = "Grant permission to view infrastructure data externally", Checked = keyConfiguration?.CanViewInfrastructure ?? false };
            var chkUpdateInfrastructure = new SimpleCheckBox { Text = "Grant permission to update infrastructure in this instance from external data", Checked = keyConfiguration?.CanUpdateInfrastructure ?? false };
            var chkVariablesManagementApi = new SimpleCheckBox { Text = "Grant access to Variables Management API", Checked = keyConfiguration?.AllowVariablesManagementApi ?? false };
            var chkReleaseAndPackageDeployment = new SimpleCheckBox { Text = "Grant access to Release & Build Deployment API", Checked = keyConfiguration?.AllowReleaseAndPackageDeploymentApi ?? false };
            var chkCIBadgeApi = new SimpleCheckBox { Text = "Grant access to CI Badge API", Checked = keyConfiguration?.AllowCIBadgeApi ?? false };
            var txtImpersonateUser = new ValidatingTextBox { DefaultText = "system", Text = keyConfiguration?.ImpersonateUser, MaxLength = 50 };

            var saveButton = new PostBackButtonLink(
                "Save API Key",
                () =>
                {
                    try
                    {
                        // All flags are rebuilt from the checkboxes on every save. The stored
                        // configuration is replaced, not merged.
                        var configuration = new ApiKey
                        {
                            AllowNativeApi = chkNative.Checked,
                            CanUpdateInfrastructure = chkUpdateInfrastructure.Checked,
                            CanViewInfrastructure = chkViewInfrastructure.Checked,
                            AllowVariablesManagementApi = chkVariablesManagementApi.Checked,
                            AllowReleaseAndPackageDeploymentApi = chkReleaseAndPackageDeployment.Checked,
                            AllowCIBadgeApi = chkCIBadgeApi.Checked,
                            ImpersonateUser = txtImpersonateUser.Text.NullIf(string.Empty)
                        };

                        // GenerateKey runs on every save because it is an argument, even when a
                        // key was typed. Its result is coalesced with the typed text. A null
                        // ApiKeyId is passed through for a new key; otherwise the existing row's
                        // id is passed.
                        DB.ApiKeys_CreateOrUpdateApiKey(txtKey.Text.CoalesceString(GenerateKey()), txtDescription.Text, Serialization.Persistence.SerializeToPersistedObjectXml(configuration), this.ApiKeyId);
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Each failed attempt appends another message paragraph, and the modal
                        // stays open so the user can correct the input.
                        ctlError.Controls.Add(new P(ex.Message));
                        ctlError.Visible = true;
                    }
                }
            );

            this.MainContent.Add(
                ctlError,
                InfoBox.Info(new P(
                    "Visit the ",
                    new A("https://docs.example/buildmaster/reference/api?utm_source=buildmaster&utm_medium=product&utm_content=api&utm_campaign=buildmaster52", "BuildMaster API Reference") { Target = "_blank" },
                    " documentation for more information regarding the available API endpoints."
                )),
                new SlimFormField("Key:", txtKey),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Native API:", chkNative),
                new SlimFormField("Infrastructure management:", new Div(chkViewInfrastructure), new Div(chkUpdateInfrastructure)),
                new SlimFormField("Variables management:", new Div(chkVariablesManagementApi)),
                new SlimFormField("Release & build deployment:", new Div(chkReleaseAndPackageDeployment)),
                new SlimFormField("CI badge:", new Div(chkCIBadgeApi)),
                new SlimFormField("Impersonate user:", new Div(txtImpersonateUser)) { HelpText = "Requests with this key to the Variables Management and Release & Build Deployment APIs will be processed as if the specified user's credentials were used." },
                new ActionButtonContainer(saveButton, new CloseModalButtonLink() { InnerText = "Cancel" })
            );
        }

        /// <summary>
        /// Builds a 20-character key from 20 random bytes, mapping each byte to KeyCharacters by
        /// byte % 64. For example, byte 200 gives 200 % 64 = 8, which is 'I'. Since 256 is a
        /// multiple of 64, every character is equally likely.
        /// </summary>
        private static string GenerateKey()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                var randomBytes = new byte[20];
                rng.GetBytes(randomBytes);

                var newChars = new char[randomBytes.Length];
                for (int i = 0; i < randomBytes.Length; i++)
                {
                    newChars[i] = KeyCharacters[randomBytes[i] % KeyCharacters.Length];
                }

                return new string(newChars);
            }
        }
    }
}
