/*
 * Shows a modal form for creating or editing a secure credential and saves it when the user clicks
 * Save. For an existing credential, it loads the stored row and deserializes its configuration
 * XML; otherwise it takes the credential type from the query string. Permission checks against the
 * credential's application and environment decide whether the page opens and which dropdown
 * options and fields appear. A type-specific editor fills the instance, which is serialized back
 * into the database. Afterwards the page either redirects to a local ReturnUrl or closes the
 * modal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility.Credentials;
using Privobex.ExecutionEngine;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Html;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    /// <summary>
    /// Opens as a modal page and requires the CredentialsCreateEdit task before the finer
    /// per-application and per-environment checks in CreateChildControls run.
    /// </summary>
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400), PageTitle("Create Secure Credential")]
    [CanonicalUrl("/secure-credentials/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.CredentialsCreateEdit)]
    internal sealed class EditSecureCredentialsPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? CredentialId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool SimplifiedView { get; set; }

        /// <summary>
        /// Builds the URL for editing an existing credential, which the view page uses for its
        /// "Edit Credential" button.
        /// </summary>
        public static string BuildUrl(int credentialId)
        {
            return BuildUrlBase<EditSecureCredentialsPage>(Arg("CredentialId", credentialId));
        }
        /// <summary>
        /// Builds the URL for creating a credential of a given type within an application, with a
        /// page to return to after saving.
        /// </summary>
        public static string BuildUrl(Type type, ApplicationId applicationId, string returnUrl)
        {
            return BuildUrlBase<EditSecureCredentialsPage>(Arg("Type", type), Arg("ApplicationId", applicationId), Arg("ReturnUrl", returnUrl));
        }
        protected override void CreateChildControls()
        {
            // Keeps the query-string application because ApplicationId is overwritten below with
            // the credential's own application, while the dropdowns still depend on the context
            // the page was opened from.
            var appIdInContext = this.ApplicationId;
            Credentials_Extended existing = null;
            if (CredentialId != null)
            {
                existing = DB.Credentials_GetCredential(CredentialId.Value);
                // Closes the page if the credential is missing, or if it belongs to a different
                // application than the non-global context it was opened from.
                if (existing == null || (!appIdInContext.IsGlobal && appIdInContext !=(ApplicationId) existing.Application_Id))
                {
                    this.CloseModalWindow(true);
                    return;
                }

                this.Title = "Edit " + existing.Credential_Name + " Secure Credential";
                // From here on, permission checks use the stored credential's application and
                // environment rather than the query-string values.
                this.ApplicationId = (ApplicationId)existing.Application_Id;
                this.EnvironmentId = existing.Environment_Id;
            }

            if (!UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsCreateEdit, applicationId: this.ApplicationId, environmentId: this.EnvironmentId))
            {
                this.CloseModalWindow(true);
                return;
            }

            // An existing credential's type comes from its deserialized configuration, so the Type
            // argument only matters when creating.
            var instance = existing==null? null : (SecureCredentials)Persistence.DeserializeFromPersistedObjectXml(existing.Configuration_Xml);
            var type = instance?.GetType() ?? Type;
            // Closes the page when neither a stored instance nor a Type argument supplies a type.
            if (type == null)
            {
                this.CloseModalWindow(true);
                return;
            }

            var displayNameAttr = type.GetCustomAttribute<DisplayNameAttribute>();
            var name = displayNameAttr?.DisplayName ?? type.Name;

            // Controls whether the function-access checkbox and the "Show Secret Fields..." button
            // are shown.
            bool canAccessSensitiveData = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsView, applicationId: this.ApplicationId, environmentId: this.EnvironmentId);
            // Checked with no application or environment, so it is true only for a user who can
            // edit credentials globally; it controls the "(global)" option and the Application
            // field.
            bool canManageGlobal = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsCreateEdit);
            // The placeholder is built from the type's display name with spaces removed: a display
            // name of "User Name" gives "e.g. MyUserName".
            var txtName = new SimpleInput
            {
                DefaultText = "e.g. My" + name.Replace(" ", ""),
                Required = true,
                Value = existing?.Credential_Name,
                ServerValidate = CommonNameValidator.ValidateSecureResource
            };
            
            ValidatingTextBox txtDescription = new ValidatingTextBox
            {
                DefaultText = "how to use the credential, how it might differ from others of same type, etc.",
                TextMode = TextBoxMode.MultiLine,
                Rows = 4
            };
            SimpleCheckBox chkAllowFunctionAccess = new SimpleCheckBox
            {
                Checked = (bool)(existing?.AllowFunctionAccess_Indicator ?? false),
                Text = "Allow encrypted properties to be accessed in plans using the $CredentialProperty() function"
            };

            var ddlApplications = new SimpleHtml.Select();
            if (canManageGlobal)
            {
                ddlApplications.Items.Add(new Option("(global)", ""));
            }
            if (appIdInContext.IsGlobal)
            {
                // In a global context, lists only the applications where the user may edit
                // credentials.
                ddlApplications.Items.AddRange(
                                ApplicationCache.GetApplications(false)
                                    .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialsCreateEdit, applicationId: a.Application_Id))
                                    .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
                            );
                // The selection is null for a new or global credential.
                ddlApplications.SelectedValue = existing?.Application_Id?.ToString();
            }
            else
            {
                ddlApplications.Items.Add(new Option(appIdInContext.Name, appIdInContext.Id.ToString(), true));
            }

            var ddlEnvironment = new SimpleHtml.Select();
            // The "(any)" environment is offered only when the user may edit credentials for the
            // application regardless of environment.
            if (UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsCreateEdit, applicationId: this.ApplicationId))
            {
                ddlEnvironment.Items.Add(new Option("(any)", string.Empty));
            }
            ddlEnvironment.Items.AddRange(
                            DB.Environments_GetEnvironments()
                                .Where(e => UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsCreateEdit, applicationId: this.ApplicationId, environmentId: e.Environment_Id))
                                .Select(e => new Option(e.Environment_Name, e.Environment_Id.ToString()))
                        );
            // A null EnvironmentId turns into an empty string through Nullable ToString, which
            // matches the empty value of the "(any)" option.
            ddlEnvironment.SelectedValue = this.EnvironmentId.ToString();

            // Binding the editor only when a stored instance exists leaves it empty for a new
            // credential.
            var editor = CredentialsEditor.GetEditor(type);
            if (instance != null)
                editor.BindToInstance(instance);

            var btnSave = new PostBackButtonLink("Save Credential", () =>
            {
                // A new credential is created through the type's public parameterless constructor;
                // Activator.CreateInstance throws if the type has none.
                var credential = instance ?? (SecureCredentials)Activator.CreateInstance(type);
                editor.WriteToInstance(credential);

                // The application comes from the dropdown in a global context or for global
                // managers; otherwise it stays fixed to the page's application.
                int? appId = (appIdInContext.IsGlobal || canManageGlobal)
                    ? AH.ParseInt(ddlApplications.SelectedValue)
                    : this.ApplicationId.Id;
                int? environmentId = AH.ParseInt(ddlEnvironment.SelectedValue);
                // The checkbox value is saved only if the user may view credentials in the chosen
                // application and environment; otherwise null is passed instead.
                var accessIndicator = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.CredentialsView, applicationId: appId, environmentId: environmentId)
                    ? chkAllowFunctionAccess.Checked
                    : (bool?)null;

                // CredentialId is null when creating, so the same call handles both creating and
                // updating.
                DB.Credentials_CreateOrUpdateCredential(
                    Credential_Name: txtName.Value,
                    Environment_Id: environmentId,
                    Application_Id: appId,
                    LegacyResourceCredentialType_Name: null,
                    Configuration_Xml: Persistence.SerializeToPersistedObjectXml(credential),
                    AllowFunctionAccess_Indicator: accessIndicator,
                    Credential_Id: this.CredentialId
                );

                // Redirects only when WUtil.IsLocalUrl accepts ReturnUrl; any other value,
                // including none, just closes the modal.
                if (WUtil.IsLocalUrl(this.ReturnUrl))
                {
                    this.Context.Response.Redirect(this.ReturnUrl);
                }
                else
                {
                    this.CloseModalWindow();
                }
            });

            // The form shows the type name, name, type-specific editor, description and scope
            // fields, followed by the action buttons.
            this.MainContent.Add(
                new SlimFormField("Credential type:", name),
                new SlimFormField("Credential name:", txtName),
                editor.EditorControl,
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Environment:", ddlEnvironment)
                {
                    HelpText = "Selecting an environment for this credential will restrict its use to the specified environment. If selected, an error will be generated at run time if the environment in context does not match the selected environment.",
                    Visible = !this.SimplifiedView
                },
                new SlimFormField("Application:", ddlApplications)
                {
                    Visible = canManageGlobal,
                    HelpText = "Selecting an application for this credential will restrict its use to the specified application. If selected, an error will be generated at run time if the application in context does not match the selected application."
                },
                new SlimFormField("OtterScript usage:", chkAllowFunctionAccess)
                {
                    Visible = !this.SimplifiedView && canAccessSensitiveData,
                    HelpText = "This option should generally remain unchecked. The primary use case for enabling this option is integrating with third-party tools that only accept credentials as text, or other scenarios where access to clear text access is necessary such as writing out environment-restricted values to configuration files. "
                },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer { Children = { new ButtonLink(ViewSecureCredentialsPage.BuildUrl(this.CredentialId.GetValueOrDefault()), "Show Secret Fields...")}, Visible = this.CredentialId != null && canAccessSensitiveData },
                    btnSave,
                    new CloseModalButtonLink()
                    )
                );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
