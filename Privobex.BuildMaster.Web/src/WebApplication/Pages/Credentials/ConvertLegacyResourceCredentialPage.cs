/*
 * Builds a modal that converts one legacy resource credential, read from its stored configuration
 * XML, into a new secure credential, a new secure resource, or both. CreateChildControls loads the
 * row, works out which parts the conversion yields, and builds name fields plus a convert button.
 * The button's postback deletes the legacy row and inserts the new rows inside one database
 * transaction. Non-resource credentials just close the modal. Conversions that stay legacy, and
 * users without edit rights for the row's application and environment, are redirected to the
 * legacy editor.
 */
using System;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    [PageTitle("Convert Legacy Resource Credential")]
    [ModalPage]
    [CanonicalUrl("/secure-credentials/convert")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecureCredentials)]
    internal class ConvertLegacyResourceCredentialPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Bound from the query string, so the URL from BuildUrl round-trips into this property
        /// before CreateChildControls runs.
        /// </summary>
        [QueryStringArgument]
        public int CredentialId { get; set; }

        public static string BuildUrl(int credentialId)
        {
            // The argument is keyed by the property name so the query-string binding on
            // CredentialId picks it up.
            return BuildUrlBase<ConvertLegacyResourceCredentialPage>(
                Arg(nameof(CredentialId), credentialId)
            );
        }

        protected override void CreateChildControls()
        {
            // The loaded row also supplies the application, environment, name and function-access
            // flag that the new rows inherit.
            var data = DB.Credentials_GetCredential(this.CredentialId);
            var cred = Persistence.DeserializeFromPersistedObjectXml(data.Configuration_Xml) as ResourceCredentials;
            // Credentials that are not legacy resource credentials close the modal without
            // changes.
            if (cred == null)
            {
                this.CloseModalWindow();
                return;
            }

            // Either conversion may return null, and the later null checks rely on that to decide
            // which parts exist.
            var newCredential = cred.ToSecureCredentials();
            var newResource = cred.ToSecureResource();

            // When conversion yields another resource credential, or the user may not edit
            // resource credentials for this application and environment, the legacy editor is
            // opened instead.
            if (newCredential is ResourceCredentials || !UserContext.Current.CanPerformTask(BuildMasterSecuredTask.EditResourceCredentials, null, data.Application_Id, data.Environment_Id, null))
            {
                this.Context.Response.Redirect(EditCredentialPage.BuildUrl(this.CredentialId));
                return;
            }

            var credType = cred.GetType();
            // Null when the conversion yields no credential, which hides the credential fields and
            // skips creating one.
            var newCredType = newCredential?.GetType();
            var newResType = newResource?.GetType();
            
            // Username/password credentials never produce a resource, even if the conversion
            // returns one.
            bool noResource = newResType == null || cred is UsernamePasswordCredentials;
            bool noCred = newCredType == null;

            // Both names default to the legacy name; a field is required only when that part will
            // be created.
            var txtCredentialName = new SimpleInput
            {
                Required = !noCred,
                Value = noCred ? string.Empty : data.Credential_Name,
                ServerValidate = CommonNameValidator.ValidateCredential
            };

            // Validated with the secure-resource name rules, which differ from the credential
            // field's validator.
            var txtResourceName = new SimpleInput
            {
                Required = !noResource,
                Value = noResource ? string.Empty : data.Credential_Name,
                ServerValidate = CommonNameValidator.ValidateSecureResource
            };

            // The handler runs only on the postback from this button, after server validation of
            // the name fields.
            var btnConvert = new PostBackButtonLink(
                "Convert Legacy Resource Credential",
                () =>
                {
                    using (var context = new DB.Context())
                    {
                        try
                        {
                            // The delete comes first so the new credential may reuse the legacy
                            // name; a failure in any step rolls everything back, leaving the
                            // legacy credential in place.
                            context.BeginTransaction();
                            // Uses the id from the loaded row, so only the legacy record shown on
                            // the page is removed.
                            context.Credentials_DeleteCredential(data.Credential_Id);

                            if (!noCred)
                            {
                                // The new credential keeps the legacy scope (environment and
                                // application) and the function-access flag, and its XML comes
                                // from the converted object.
                                context.Credentials_CreateOrUpdateCredential(
                                    Credential_Name: txtCredentialName.Value,
                                    Environment_Id: data.Environment_Id,
                                    Application_Id: data.Application_Id,
                                    LegacyResourceCredentialType_Name: null,
                                    Configuration_Xml: Persistence.SerializeToPersistedObjectXml(newCredential),
                                    AllowFunctionAccess_Indicator: data.AllowFunctionAccess_Indicator
                                );
                            }

                            if (!noResource)
                            {
                                // Links the resource to the new credential by name; a global
                                // credential is referenced with a "global::" prefix, so a global
                                // credential named Prod becomes "global::Prod", while an
                                // application credential keeps its plain name.
                                context.SecureResources_CreateOrUpdateSecureResource(
                                    SecureResource_Name: txtResourceName.Value,
                                    SecureResource_Description: null,
                                    Application_Id: data.Application_Id, 
                                    ResourceType_Code: Domains.SecureResourceTypeCode.FromType(newResource.GetType()),
                                    Configuration_Xml: Persistence.SerializeToPersistedObjectXml(newResource),
                                    Credential_Name: !noCred ? (data.Application_Id == null ? "global::" + txtCredentialName.Value : txtCredentialName.Value) : null
                                );
                            }

                            context.CommitTransaction();    
                            // Closing happens only after a successful commit.
                            this.CloseModalWindow(false);
                        }
                        catch
                        {
                            // Rolls back the delete together with any inserts, then rethrows so
                            // the postback still fails visibly.
                            context.RollbackTransaction();
                            throw;
                        }
                    }
                }
            );

            // All fields are added up front; Visible hides the parts the conversion does not
            // produce, which matches the Required flags set above.
            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Warning,
                    new P(
                        cred.GetType().GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? cred.GetType().Name, 
                        " is a legacy Resource Credential and can be converted into ", 
                        noResource ? "a Secure Credential" : noCred ? "A Secure Resource" : "a separate Secure Resource and Secure Credential",
                        ". This operation is irrevocable, and you may need to edit plans or operations that use the resource credential. ",
                        "See our ",
                        PrivobexDocsLink.SecureResources("Resource Credential Documentation"),
                        " to learn more. "
                    ),
                    new ActionButtonContainer(
                        new ButtonLink(EditCredentialPage.BuildUrl(this.CredentialId), "Edit in Legacy Resource Credential Editor...")
                    )
                ),
                new SlimFormField("Application:", data.Application_Name ?? "(global)"),
                new SlimFormField("New credential name:", txtCredentialName) { Visible = !noCred },
                new SlimFormField("New Credential type:", newCredType?.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? newCredType?.Name) { Visible = !noCred },
                new SlimFormField("New resource name:", txtResourceName) { Visible = !noResource },
                new SlimFormField("New resource type:", newResType?.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? newResType?.Name) { Visible = !noResource },
                new ActionButtonContainer(btnConvert, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Left empty so that the page attribute's task check is the only privilege check; the
        /// finer application/environment check happens in CreateChildControls.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
