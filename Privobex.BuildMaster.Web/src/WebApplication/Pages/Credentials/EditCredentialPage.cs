/*
 * Renders a modal form for creating or editing a legacy resource credential, and saves it on
 * postback. Query-string properties pick the credential, its type and its scope. A lazily loaded
 * credential row is shared by the privilege check and by CreateChildControls. The form offers
 * name, environment, application and function-access inputs plus a type-specific editor. Those
 * lists are narrowed by the application-to-environment map from
 * GetApplicationEnvironmentPermissions. The save handler copies the editor into a credentials
 * instance, serializes it and stores it, while an Ajax method returns the decrypted encrypted
 * properties after running its own read check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Adapters;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.CredentialResolvers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using BM = Privobex.BuildMaster;
using Collections = System.Collections.Generic;
using DB = Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Controls.Extensions;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials
{
    [PageTitle("Create Credential")]
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/administration/credentials/edit")]
    internal sealed class EditCredentialPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Shared by ValidatePrivileges and CreateChildControls, so both see the same row; the
        /// database is queried once, on the first read of Value, using whatever CredentialId holds
        /// at that moment.
        /// </summary>
        private Lazy<Data.Tables.Credentials_Extended> getCredential;

        /// <summary>
        /// An existing credential requires the create/edit right in its stored application and
        /// environment. A new one passes with that right in the requested scope, or failing that,
        /// with the right in any one environment of the requested application.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.getCredential.Value != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: this.getCredential.Value.Application_Id, environmentId: this.getCredential.Value.Environment_Id);
            }
            else if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: this.ApplicationId, environmentId: this.EnvironmentId))
            {
                // Goes over every environment returned, without the active filter used in
                // GetApplicationEnvironmentPermissions, and stops at the first permitted one. For
                // example, ApplicationId 5 with the right only in environment 3 opens the page.
                foreach (var env in new DB.Context(false).Environments_GetEnvironments())
                {
                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: this.ApplicationId, environmentId: env.Environment_Id))
                        return;
                }

                // Reached only when no environment grants the right for the requested application.
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.CredentialCreateEdit, WebUserContext.UserInfo.Name);
            }
        }

        public EditCredentialPage()
        {
            // The lambda captures this, so CredentialId is read when Value is first evaluated, not
            // when the page is constructed.
            this.getCredential = new Lazy<Data.Tables.Credentials_Extended>(() => DB.Credentials_GetCredential(this.CredentialId));
        }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? CredentialId { get; set; }
        /// <summary>
        /// Chooses the credentials class for a new credential; when it is null on an edit, the type
        /// of the stored instance is used instead.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }
        /// <summary>
        /// When set, the environment and function-access fields are hidden, though their values are
        /// still read on save.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public bool SimplifiedView { get; set; }

        /// <summary>
        /// The argument names passed here match the property names above, which the query-string
        /// binding fills.
        /// </summary>
        public static string BuildUrl(int? credentialId = null, Type type = null, int? applicationId = null, int? environmentId = null, string returnUrl = null, bool simplifiedView = false)
        {
            return HttpArgumentProvider.BuildUrl<EditCredentialPage>(
                Arg("CredentialId", credentialId),
                Arg("Type", type),
                Arg("ApplicationId", applicationId),
                Arg("EnvironmentId", environmentId),
                Arg("ReturnUrl", returnUrl),
                Arg("SimplifiedView", simplifiedView)
            );
        }

        protected override void CreateChildControls()
        {
            // Maps application id to the environment ids where the user may create or edit
            // credentials; key 0 holds environments permitted without an application.
            var permissions = GetApplicationEnvironmentPermissions();
            var credential = this.getCredential.Value;
            if (credential != null)
            {
                this.Title = "Edit " + credential.Credential_Name + " " + credential.LegacyResourceCredentialType_Name + " Credential";
            }

            var txtName = new SimpleInput
            {
                Required = true,
                Value = credential?.Credential_Name,
                ServerValidate = val => CommonNameValidator.ValidateCredential(val)
            };
            var chkAllowFunctionAccess = new SimpleCheckBox
            {
                Checked = credential?.AllowFunctionAccess_Indicator ?? YNIndicator.No,
                Text = "Allow encrypted properties to be accessed in plans using the $CredentialProperty() function"
            };
            var ctlEnvironment = new SelectList();
            // The "(any)" entry with an empty value appears only when the user holds the right for
            // the application without naming an environment.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: credential?.Application_Id ?? this.ApplicationId))
                ctlEnvironment.Items.Add(new SelectListItem("(any)", string.Empty));
            // An application missing from the map (e.g. a deactivated one) lists no environments.
            permissions.TryGetValue(credential?.Application_Id ?? this.ApplicationId ?? 0, out var permittedEnvironmentIds);
            // Only environments in the map entry are listed. For example, with the map {0:[1,2],
            // 5:[2]} and ApplicationId 5, only environment 2 appears; with no application, key 0
            // yields 1 and 2.
            ctlEnvironment.Items.AddRange(
                from e in new DB.Context(false).Environments_GetEnvironments()
                where permittedEnvironmentIds != null && permittedEnvironmentIds.Contains(e.Environment_Id)
                select new SelectListItem(e.Environment_Name, e.Environment_Id.ToString(), credential?.Environment_Id == e.Environment_Id)
            );
            // A null int? gives an empty string from ToString, which selects the "(any)" entry
            // when it exists.
            ctlEnvironment.SelectedValue = (credential?.Environment_Id ?? this.EnvironmentId).ToString();

            var ddlApplication = new SelectList();
            // An application is listed only if it has a map entry, meaning at least one active
            // environment where the user holds the right.
            ddlApplication.Items.AddRange(
                from a in new DB.Context(false).Applications_GetApplications(null, false)
                where permissions.ContainsKey(a.Application_Id)
                select new SelectListItem(a.Application_Name, a.Application_Id.ToString(), @group: a.ApplicationGroup_Name)
            );
            // The "(system)" entry with an empty value is offered only to users holding the right
            // with no application or environment scope.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit))
                ddlApplication.Items.Insert(0, new SelectListItem("(system)", ""));
            ddlApplication.SelectedValue = (credential?.Application_Id ?? this.ApplicationId).ToString();

            // For an edit, the instance is rebuilt from the stored type name, name and scope; it
            // stays null for a new credential.
            var resourceCredentials = credential == null ? null : ResourceCredentials.Create(credential.LegacyResourceCredentialType_Name, credential.Credential_Name, credential.Environment_Id, credential.Application_Id, false);
            var type = this.Type ?? resourceCredentials?.GetType();
            // Thrown when neither the query string nor a stored credential supplies a type.
            if (type == null) throw new InvalidOperationException("Credential not found.");
            var editor = CredentialsEditor.GetEditor(type);
            // Only edits bind stored values into the editor; a new credential starts from the
            // editor's own state.
            if (resourceCredentials != null) editor.BindToInstance(resourceCredentials);

            var btnSubmit = new PostBackButtonLink(
                "Save Credential",
                () =>
                {
                    // A new credential gets a fresh instance from the type's parameterless
                    // constructor; an edit reuses the loaded instance.
                    var instance = resourceCredentials ?? (ResourceCredentials)Activator.CreateInstance(type);
                    editor.WriteToInstance(instance);

                    var name = txtName.Value;
                    var environmentId = AH.ParseInt(ctlEnvironment.SelectedValue);
                    // Only users with the unscoped right may move a credential between
                    // applications. Everyone else keeps the stored application, or the one from
                    // the query string; a new credential with neither takes the shown list's choice.
                    var applicationId = WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit) ? AH.ParseInt(ddlApplication.SelectedValue) : (credential != null ? credential.Application_Id : this.ApplicationId ?? AH.ParseInt(ddlApplication.SelectedValue));
                    // The scope saved must be one the user may create or edit credentials in.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: applicationId, environmentId: environmentId);
                    // The type must carry ScriptAliasAttribute; its alias is the type name stored
                    // and later handed to ResourceCredentials.Create.
                    var typeName = type.GetCustomAttribute<ScriptAliasAttribute>().Alias;
                    // The XML of the instance, with the editor values already written into it, is
                    // what gets stored as the configuration.
                    var persistedProperties = Persistence.SerializeToPersistedObjectXml(instance);
                    // A null id here makes the call create a new row rather than update one.
                    var credentialId = this.CredentialId;
                    
                    // The checkbox value is passed only when the user holds the read right in the
                    // original scope; otherwise null goes in its place, matching the rule that
                    // hides that field.
                    DB.Credentials_CreateOrUpdateCredential(
                        Credential_Name: name,
                        Environment_Id: environmentId,
                        Application_Id: applicationId,
                        LegacyResourceCredentialType_Name: typeName,
                        Configuration_Xml: persistedProperties,
                        AllowFunctionAccess_Indicator: WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialRead, applicationId: credential?.Application_Id ?? this.ApplicationId, environmentId: credential?.Environment_Id) ? (YNIndicator?)chkAllowFunctionAccess.Checked : null,
                        Credential_Id: credentialId
                    );
                    
                    // ReturnUrl is followed only when WUtil.IsLocalUrl accepts it; otherwise the
                    // modal is closed with true.
                    if (this.ReturnUrl != null && WUtil.IsLocalUrl(this.ReturnUrl))
                        this.RedirectAndCompleteRequest(this.ReturnUrl);
                    else
                        this.CloseModalWindow(true);
                }
            );

            // The notice shows only when editing. If ToSecureCredentials returns the same object,
            // compared by reference, the "update extensions" paragraph shows; otherwise the
            // Convert button shows instead.
            this.MainContent.Add(
                new InfoBox(InfoBoxType.Notice,
                    new P(
                        (type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? type.Name),
                        " is a legacy Resource Credential, and should be converted into a separate Secure Resource and Secure Credential. ",
                        "See our ",
                        PrivobexDocsLink.SecureResources("Resource Credential Documentation"),
                        " to learn more. "
                    ),
                    new P(
                        "Please ",
                        new A(ExtensionsOverviewPage.BuildUrl(), "update extensions")
                        {
                            Target = "_top"
                        },
                        " to perform the conversion."
                    ) { Visible = resourceCredentials?.ToSecureCredentials() == (object)resourceCredentials },
                    new ActionButtonContainer(
                        new ButtonLink(ConvertLegacyResourceCredentialPage.BuildUrl(this.CredentialId ?? 0), "Convert...")
                    ) { Visible = !(resourceCredentials?.ToSecureCredentials() == (object)resourceCredentials) }
                )
                { Visible = this.CredentialId != null },

                new SlimFormField("Name:", txtName),
                new SlimFormField("Environment:", ctlEnvironment)
                {
                    HelpText = "Selecting an environment for this credential will restrict its use to the specified environment. If selected, an error will be generated at run time if the environment in context does not match the selected environment.",
                    Visible = !this.SimplifiedView
                },
                new SlimFormField("Application:", ddlApplication)
                {
                    Visible = this.ApplicationId == null,
                    HelpText = "Selecting an application for this credential will restrict its use to the specified application. If selected, an error will be generated at run time if the application in context does not match the selected application."
                },
                new SlimFormField("OtterScript usage:", chkAllowFunctionAccess)
                {
                    Visible = !this.SimplifiedView && WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialRead, applicationId: credential?.Application_Id ?? this.ApplicationId, environmentId: credential?.Environment_Id),
                    HelpText = "This option should generally remain unchecked. The primary use case for enabling this option is integrating with third-party tools that only accept credentials as text, or other scenarios where access to clear text access is necessary such as writing out environment-restricted values to configuration files. "
                },
                editor.EditorControl,
                new SlimFormField(
                    "Hidden fields:",
                    new Div { ID = "dialog" },
                    new A(DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string>)ShowDecrypted) + "?credentialId=" + this.CredentialId, "Show hidden...") { ID = "show-hidden" }
                )
                {
                    // Shown only with the read right and at least one encrypted property; the link
                    // calls ShowDecrypted with the current credential id appended to the query.
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialRead, applicationId: credential?.Application_Id ?? this.ApplicationId, environmentId: credential?.Environment_Id) && HasHiddenValue(resourceCredentials)
                },
                new ActionButtonContainer(btnSubmit, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Returns true when any public property of the instance has a PersistentAttribute with
        /// Encrypted set, and false for a null instance such as a new credential.
        /// </summary>
        private bool HasHiddenValue(ResourceCredentials c)
        {
            if (c == null)
                return false;

            return c.GetType().GetProperties()
                .Select(p => new { p, attr = p.GetCustomAttribute<PersistentAttribute>() })
                .Where(a => a.attr?.Encrypted ?? false)
                .Select(a => a.p)
                .Any();
        }

        /// <summary>
        /// Manual validation is forced because the method checks the read right itself, after
        /// loading the credential, against that credential's own scope.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod, Privobex.Security.ForceManualTaskValidation]
        private static string ShowDecrypted(int credentialId)
        {
            var credential = DB.Credentials_GetCredential(credentialId);
            // Returns a message as text instead of throwing, so the dialog simply shows it.
            if (credential == null)
                return "Credential not found.";

            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.CredentialRead, applicationId: credential.Application_Id, environmentId: credential.Environment_Id);

            // The instance is rebuilt from the stored row rather than from page state, since this
            // static method has only the id.
            var resourceCredentials = ResourceCredentials.Create(credential.LegacyResourceCredentialType_Name, credential.Credential_Name, credential.Environment_Id, credential.Application_Id, false);

            // Produces HTML with each encrypted property's name and then its value in a pre block,
            // both HTML-encoded and joined by line breaks.
            return string.Join("<br />",
                resourceCredentials.GetType().GetProperties()
                .Select(p => new { p, attr = p.GetCustomAttribute<PersistentAttribute>() })
                .Where(a => a.attr?.Encrypted ?? false)
                .Select(a => HttpUtility.HtmlEncode(a.p.Name) + "<br /><pre>" + HttpUtility.HtmlEncode(GetClearValue(a.p.GetValue(resourceCredentials))) + "</pre>")
            );
        }

        /// <summary>
        /// Turns a property value into plain text: a SecureString is unprotected, with null
        /// becoming empty.
        /// </summary>
        private static string GetClearValue(object value)
        {
            if (value is SecureString ss)
                return AH.Unprotect(ss) ?? "";

            if (value is byte[] bytes)
            {
                // Bytes are decoded as UTF-8, and the array is then zeroed in place, so the
                // property's own array is cleared too.
                var str = PrivobexLib.UTF8Encoding.GetString(bytes);
                Array.Clear(bytes, 0, bytes.Length);
                return str;
            }

            // Any other value uses ToString, and null gives an empty string.
            return (value?.ToString()) ?? "";
        }

        /// <summary>
        /// Crosses every application with each active environment, keeps the pairs where the user
        /// holds the create/edit right, and groups them by application. Applications with no kept
        /// pair get no entry. For example, apps 5 and 6, environments 1 and 2, and the right only
        /// in (5,1) and (5,2) give {5:[1,2]} before key 0 is added. CanPerformTask runs once per
        /// application-environment pair.
        /// </summary>
        internal static Dictionary<int, int[]> GetApplicationEnvironmentPermissions()
        {
            var envIds = new DB.Context(false).Environments_GetEnvironments().Where(e => e.Active_Indicator == YNIndicator.Yes).Select(e => e.Environment_Id).ToArray();
            var appEnvPairs = (
                from a in new DB.Context(false).Applications_GetApplications(null, false).SelectMany(app => envIds, (app, e) => new { a = app, e })
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit, applicationId: a.a.Application_Id, environmentId: a.e)
                select a
            )
            .GroupBy(a => a.a.Application_Id)
            .Select(g => new { Key = g.Key, Value = g.Select(g1 => g1.e).ToArray() });

            var dict = appEnvPairs.ToDictionary(k => k.Key, v => v.Value);
            // Key 0 holds the active environments permitted with no application, which the
            // environment list uses when no application is in play.
            dict.Add(0, envIds.Where(e => WebUserContext.CanPerformTask(BuildMasterSecuredTask.CredentialCreateEdit, environmentId: e)).ToArray());
            return dict;
        }
    }
}
