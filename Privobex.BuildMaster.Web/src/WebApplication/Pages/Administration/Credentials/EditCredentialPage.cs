/*
 * Renders a modal form for creating or editing a stored credential, and saves it on postback. A
 * lazily loaded credential row is shared by the privilege check, which runs first, and by control
 * building, so the row is read at most once per request. Permitted application and environment
 * pairs are worked out once and then limit both drop-downs. The save handler checks privileges
 * again against the submitted scope, serializes the typed credential and writes it. A separate
 * AJAX method decodes a credential's encrypted properties for users with secure plan access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials
{
    [PageTitle("Create Credential")]
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [CanonicalUrl("/administration/credentials/edit")]
    internal sealed class EditCredentialPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Shared by ValidatePrivileges and CreateChildControls. Stays null for a new credential.
        /// </summary>
        private Lazy<Credentials_Extended> getCredential;

        /// <summary>
        /// An existing credential is checked against its own stored application and environment. A
        /// new one passes if the user may manage credentials at the query-string scope, or in any
        /// active environment of that application. Otherwise the method throws, naming the user.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            if (this.getCredential.Value != null)
            {
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageCredential, null, this.getCredential.Value.Application_Id, this.getCredential.Value.Environment_Id);
            }
            else
            {
                if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, this.ApplicationId, this.EnvironmentId))
                    return;

                var envs = new DB.Context(false).Environments_GetEnvironments(includeInactive: false);
                foreach (var e in envs)
                {
                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, this.ApplicationId, e.Environment_Id))
                        return;
                }

                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ManageCredential, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name);
            }
        }

        public EditCredentialPage()
        {
            // The lambda reads CredentialId only when Value is first used. That is after the
            // query-string arguments are bound, not here in the constructor, where CredentialId is
            // still unset.
            this.getCredential = new Lazy<Credentials_Extended>(() => DB.Credentials_GetCredential(this.CredentialId));
        }

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? CredentialId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReturnUrl { get; set; }

        /// <summary>
        /// Produces a URL whose query-string names match the optional properties above. Arguments
        /// left null fall back to the properties' optional defaults.
        /// </summary>
        public static string BuildUrl(int? credentialId = null, Type type = null, int? applicationId = null, int? environmentId = null, string returnUrl = null) => HttpArgumentProvider.BuildUrl<EditCredentialPage>(Arg("CredentialId", credentialId), Arg("Type", type), Arg("ApplicationId", applicationId), Arg("EnvironmentId", environmentId), Arg("ReturnUrl", returnUrl));

        protected override void CreateChildControls()
        {
            var permissions = GetApplicationEnvironmentPermissions();

            // When editing, the title replaces the "Create Credential" text from the page
            // attribute.
            var credential = this.getCredential.Value;
            if (credential != null)
            {
                this.Title = $"Edit {credential.Credential_Name} {credential.CredentialType_Name} Credential";
            }

            var txtName = new SimpleInput
            {
                Required = true,
                Value = credential?.Credential_Name,
                ServerValidate = CommonNameValidator.ValidateCredential
            };

            var chkAllowFunctionAccess = new SimpleCheckBox
            {
                Checked = credential?.AllowFunctionAccess_Indicator == YNIndicator.Yes,
                Text = "Allow encrypted properties to be accessed in plans using the $CredentialProperty() function"
            };

            var ctlEnvironment = new SelectList();
            // "(any)" has an empty value, so a null Nullable<int> in the SelectedValue assignment
            // below selects it.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, credential?.Application_Id ?? this.ApplicationId, null, null))
            {
                ctlEnvironment.Items.Add(new SelectListItem("(any)", string.Empty));
            }
            // The lookup key falls back to 0 when no application is known, so it hits the system
            // entry added in GetApplicationEnvironmentPermissions. An application id that is
            // missing from the dictionary lists no environments.
            permissions.TryGetValue(credential?.Application_Id ?? this.ApplicationId.GetValueOrDefault(), out var permittedEnvironmentIds);
            // Only environments in the permitted id array for the looked-up application are
            // offered. The credential's current environment is marked as selected.
            ctlEnvironment.Items.AddRange(
                from e in new DB.Context(false).Environments_GetEnvironments(null)
                where permittedEnvironmentIds != null && permittedEnvironmentIds.Contains(e.Environment_Id)
                select new SelectListItem(
                    e.Environment_Name,
                    e.Environment_Id.ToString(),
                    credential?.Environment_Id == e.Environment_Id
                )
            );
            // Nullable<int>.ToString() gives "" when there is no value, so an unscoped credential
            // selects "(any)". For example, Environment_Id 7 selects the item with value "7".
            ctlEnvironment.SelectedValue = (credential?.Environment_Id ?? this.EnvironmentId).ToString();
            
            var ddlApplication = new SelectList();
            // Only applications that are keys in the permission map appear. An application is a
            // key only when at least one active environment permits managing credentials in it.
            ddlApplication.Items.AddRange(
                from a in new DB.Context(false).Applications_GetApplications(null, includeDeleted: false)
                where permissions.ContainsKey(a.Application_Id)
                select new SelectListItem(a.Application_Name, a.Application_Id.ToString(), selected: false, @group: a.ApplicationGroup_Name)
            );

            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, null, null, null))
            {
                // The empty value lets a null application id select "(system)" through the same
                // ToString rule as the environment list.
                ddlApplication.Items.Insert(0, new SelectListItem("(system)", ""));
            }

            ddlApplication.SelectedValue = (credential?.Application_Id ?? this.ApplicationId).ToString();

            // For an existing credential, a typed instance is built from its stored type name,
            // name and scope. It is then the source of the editor's values and the target of saved
            // edits.
            var deserialized = credential != null ? ResourceCredentials.Create(credential.CredentialType_Name, credential.Credential_Name, credential.Environment_Id, credential.Application_Id) : null;
            // A Type from the query string wins over the stored type. A new credential needs one,
            // or the page stops with an exception.
            var type = this.Type ?? deserialized?.GetType();
            if (type == null)
            {
                throw new InvalidOperationException("Credential not found.");
            }

            var editor = CredentialsEditor.GetEditor(type);
            if (deserialized != null)
            {
                editor.BindToInstance(deserialized);
            }

            var btnSave = new PostBackButtonLink(
                "Save Credential",
                () =>
                {
                    // An existing instance is reused, so edits are written onto the loaded object.
                    // A new one comes from the type's parameterless constructor.
                    var instance = deserialized ?? (ResourceCredentials)Activator.CreateInstance(type);
                    editor.WriteToInstance(instance);

                    var name = txtName.Value;
                    var environmentId = AH.ParseInt(ctlEnvironment.SelectedValue);
                    int? appId;

                    // A user without system-wide rights keeps the credential's existing
                    // application, or the one from the query string; only a new credential with
                    // neither takes the shown drop-down's choice, which the check below then tests.
                    if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, null, null, null))
                    {
                        appId = credential != null ? credential.Application_Id : this.ApplicationId ?? AH.ParseInt(ddlApplication.SelectedValue);
                    }
                    else
                    {
                        appId = AH.ParseInt(ddlApplication.SelectedValue);
                    }

                    // This runs against the submitted application and environment, so choosing a
                    // scope the user cannot manage stops the save.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageCredential, null, appId, environmentId);

                    // The type's script alias is stored as the credential type name. The instance
                    // itself is stored as persisted-object XML.
                    var scriptName = type.GetCustomAttribute<ScriptAliasAttribute>().Alias;
                    var data = Persistence.SerializeToPersistedObjectXml(instance);

                    bool? allowFunctionAccess;

                    // The check uses the original or query-string scope, not the newly chosen one.
                    // Users without secure plan access never see the checkbox, and they send null
                    // instead of its value.
                    if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecurePlanAccess, null, credential?.Application_Id ?? this.ApplicationId, credential?.Environment_Id, null))
                    {
                        allowFunctionAccess = null;
                    }
                    else
                    {
                        allowFunctionAccess = chkAllowFunctionAccess.Checked;
                    }

                    // CredentialId stays null when a new credential is being created.
                    DB.Credentials_CreateOrUpdateCredential(
                        Name: name,
                        Environment_Id: environmentId,
                        Application_Id: appId,
                        ResourceCredentialName: scriptName,
                        Credential_Xml: data,
                        AllowFunctionAccess_Indicator: (YNIndicator?)allowFunctionAccess,
                        Credential_Id: this.CredentialId
                    );

                    // A return URL is followed only when it is local. Otherwise the modal closes.
                    if (this.ReturnUrl != null && WUtil.IsLocalUrl(this.ReturnUrl))
                    {
                        this.RedirectAndCompleteRequest(this.ReturnUrl);
                    }
                    else
                    {
                        this.CloseModalWindow(true);
                    }
                }
            );
            
            // The application field is hidden when the query string fixes the application. The
            // hidden-fields link calls ShowDecrypted with the current CredentialId appended.
            this.MainContent.Add(new[] {
                new SlimFormField("Name:", txtName),
                new SlimFormField("Environment:", ctlEnvironment)
                {
                    HelpText = "Selecting an environment for this credential will restrict its use to the specified environment. If selected, an error will be generated at run time if the environment in context does not match the selected environment."
                },
                new SlimFormField("Application:", ddlApplication)
                {
                    Visible = !this.ApplicationId.HasValue,
                    HelpText = "Selecting an application for this credential will restrict its use to the specified application. If selected, an error will be generated at run time if the application in context does not match the selected application."
                },
                new SlimFormField("Plan usage:", chkAllowFunctionAccess)
                {
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecurePlanAccess, null, credential?.Application_Id ?? this.ApplicationId, credential?.Environment_Id),
                    HelpText = "This option should generally remain unchecked. The primary use case for enabling this option is integrating with third-party tools that only accept credentials as text, or other scenarios where access to clear text access is necessary such as writing out environment-restricted values to configuration files. "
                },
                editor.EditorControl,
                new SlimFormField("Hidden fields:", new Div { ID = "dialog" }, new A(DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string>(ShowDecrypted)) + "?credentialId=" + this.CredentialId, "Show hidden...") { ID = "show-hidden" })
                {
                    // The link shows only for an existing credential whose type has at least one
                    // encrypted persistent property, and only to users with secure plan access at
                    // its scope.
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecurePlanAccess, null, credential?.Application_Id ?? this.ApplicationId, credential?.Environment_Id) && this.HasHiddenValue(deserialized)
                },
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            });
        }

        /// <summary>
        /// Returns true when any public property of the instance's runtime type has a Persistent
        /// attribute with Encrypted set. A null instance gives false.
        /// </summary>
        private bool HasHiddenValue(ResourceCredentials c)
        {
            if (c == null)
                return false;

            var props = c.GetType().GetProperties().Select(p => new { p, attr = p.GetCustomAttribute<PersistentAttribute>() });
            return props.Where(a => a.attr?.Encrypted == true).Select(a => a.p).Any();
        }

        [Privobex.Web.Handlers.AjaxMethod]
        [ForceManualTaskValidation]
        private static string ShowDecrypted(int credentialId)
        {
            var c = DB.Credentials_GetCredential(credentialId);
            if (c == null)
            {
                return "Credential not found.";
            }

            // The privilege check is done here in code, after the lookup, against the stored
            // application and environment.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageSecurePlanAccess, null, c.Application_Id, c.Environment_Id);

            var credential = ResourceCredentials.Create(c.CredentialType_Name, c.Credential_Name, c.Environment_Id, c.Application_Id);

            var props = credential.GetType().GetProperties().Select(p => new { p, attr = p.GetCustomAttribute<PersistentAttribute>() });
            var vp = props.Where(a => a.attr?.Encrypted == true).Select(a => HttpUtility.HtmlEncode(a.p.Name) + "<br /><pre>" + HttpUtility.HtmlEncode(GetClearValue(a.p.GetValue(credential))) + "</pre>");
            return string.Join("<br />", vp);
        }

        /// <summary>
        /// Turns a property value into display text. Null becomes "".
        /// </summary>
        private static string GetClearValue(object value)
        {
            if (value is SecureString ss)
                return AH.Unprotect(ss) ?? "";

            if (value is byte[] bytes)
            {
                // Byte arrays are decoded as UTF-8, and then the same array is zeroed in place.
                // This changes the array held by the credential instance.
                var str = PrivobexLib.UTF8Encoding.GetString(bytes);
                Array.Clear(bytes, 0, bytes.Length);
                return str;
            }

            return value?.ToString() ?? "";
        }

        /// <summary>
        /// Maps each active application id to the active environment ids in which the user may
        /// manage credentials. Applications with no such environment get no key. For example, with
        /// apps 1 and 2, environments 10 and 20, and rights only on app 1, the result is {1: [10,
        /// 20], 0: system-level environment ids}.
        /// </summary>
        internal static Dictionary<int, int[]> GetApplicationEnvironmentPermissions()
        {
            var envIds = new DB.Context(false).Environments_GetEnvironments(includeInactive: false).Select(e => e.Environment_Id).ToArray();
            var perms = (from a in new DB.Context(false).Applications_GetApplications(null, includeDeleted: false)
                         from e in envIds
                         where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, a.Application_Id, e)
                         select new { a, e })
                    .GroupBy(a => a.a.Application_Id, (k, v) => new { k, v = v.Select(g1 => g1.e).ToArray() })
                    .ToDictionary(k => k.k, v => v.v);

            // Key 0 holds the environments allowed with no application. It is added even when its
            // array is empty, so a lookup that falls back to 0 always finds an entry.
            perms.Add(0, (from e in envIds
                          where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageCredential, null, null, e)
                          select e).ToArray());

            return perms;
        }
    }
}
