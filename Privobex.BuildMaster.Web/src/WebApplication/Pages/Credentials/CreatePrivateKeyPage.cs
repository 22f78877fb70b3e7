using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensions.Credentials;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    /// <summary>
    /// Creates a private key credential (user name, private key and its passphrase) in the
    /// application given, or global.
    /// </summary>
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400), PageTitle("Create Private Key Credential")]
    [CanonicalUrl("/secure-credentials/create-private-key")]
    [SecuredTaskRequired(BuildMasterSecuredTask.CredentialsCreateEdit)]
    internal sealed class CreatePrivateKeyPage : BuildMasterSimplePage
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        public static string BuildUrl(ApplicationId applicationId)
        {
            return BuildUrlBase<CreatePrivateKeyPage>(Arg("ApplicationId", applicationId));
        }

        protected override void CreateChildControls()
        {
            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = CommonNameValidator.ValidateSecureResource
            };
            var editor = CredentialsEditor.GetEditor(typeof(PrivateKeyCredentials));

            var btnSave = new PostBackButtonLink("Save Credential", () =>
            {
                var credential = new PrivateKeyCredentials();
                editor.WriteToInstance(credential);

                DB.Credentials_CreateOrUpdateCredential(
                    Credential_Name: txtName.Value,
                    Environment_Id: null,
                    Application_Id: this.ApplicationId,
                    LegacyResourceCredentialType_Name: null,
                    Configuration_Xml: Persistence.SerializeToPersistedObjectXml(credential),
                    AllowFunctionAccess_Indicator: null
                );

                this.CloseModalWindow();
            });

            this.MainContent.Add(
                new SlimFormField("Credential name:", txtName),
                editor.EditorControl,
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
