/*
 * A modal page that creates a secure resource or edits an existing one, working from either a
 * stored record id or a resource type taken from the query string. It builds a form with name,
 * description, application scope, a type-specific editor and a credential picker. The save
 * callback captures those controls and the loaded instance, writes the editor's values into the
 * instance, serializes it, and stores everything with one create-or-update call. The stored
 * application id, once loaded, replaces the query-string one, so credential lookup and the
 * "create..." link use the resource's own application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.Credentials;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.SecureResources;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources
{
    using Controls = Privobex.Web.Controls;

    /// <summary>
    /// Access needs ManageSecureResources, and ISecuredByApplication exposes the page's application
    /// id so that check can be scoped to one application.
    /// </summary>
    [CanonicalUrl("/secure-resources/edit")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSecureResources)]
    [ModalPage(MinimumWidth = 600, MinimumHeight = 400)]
    [PageTitle("Create Secure Resource")]
    internal sealed class EditSecureResourcePage : BuildMasterSimplePage, ISecuredByApplication
    {
        /// <summary>
        /// A value here means edit mode; without it, Type must be given for create mode.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? SecureResourceId { get; set; }
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }

        int? ISecuredByApplication.ApplicationId => (int?)this.ApplicationId;

        /// <summary>
        /// The two builders match the two modes; both are also used as the return URL for the
        /// credential-creation link below.
        /// </summary>
        public static string BuildUrl(int secureResourceId) => BuildUrlBase<EditSecureResourcePage>(Arg("SecureResourceId", secureResourceId));
        public static string BuildUrl(Type type, ApplicationId applicationId) => BuildUrlBase<EditSecureResourcePage>(Arg("Type", type), Arg("ApplicationId", applicationId));

        protected override void CreateChildControls()
        {
            // Fully qualified because the enclosing namespace is also named SecureResources, which
            // would hide a bare type name.
            Privobex.BuildMaster.Data.Tables.SecureResources resource = null;
            if (this.SecureResourceId != null)
            {
                resource = DB.SecureResources_GetSecureResource(this.SecureResourceId);
                // An unknown id closes the modal instead of showing an empty form.
                if (resource == null)
                {
                    this.CloseModalWindow(true);
                    return;
                }
                this.Title = "Edit " + resource.SecureResource_Name + " Secure Resource";
                this.ApplicationId = resource.Application_Id;
            }

            // The stored XML is the serialized resource object itself, so its runtime type decides
            // the editor in edit mode.
            var resourceInstance = resource == null ? null : (SecureResource)Persistence.DeserializeFromPersistedObjectXml(resource.Configuration_Xml);
            // The deserialized instance's type wins over the query-string Type; with neither,
            // there is nothing to edit and the modal closes.
            var resourceType = resourceInstance?.GetType() ?? this.Type;
            if (resourceType == null)
            {
                this.CloseModalWindow(true);
                return;
            }

            // Falls back to the class name when there is no DisplayNameAttribute; a display name
            // "Example Server" gives the placeholder "e.g. MyExampleServer".
            var resourceName = resourceType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? resourceType.Name;

            var txtName = new SimpleInput
            {
                DefaultText = "e.g. My" + resourceName.Replace(" ", ""),
                Required = true,
                Value = resource?.SecureResource_Name,
                ServerValidate = CommonNameValidator.ValidateSecureResource
            };

            var txtDescription = new ValidatingTextBox
            {
                DefaultText = "how to use the resource, how it might differ from others of same type, etc.",
                Text = resource?.SecureResource_Description,
                TextMode = TextBoxMode.MultiLine,
                Rows = 4
            };

            var ddlApplications = new Controls.SimpleHtml.Select();
            // The "(global)" entry, whose value is empty, is offered only to users allowed the
            // task without an application scope.
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources))
                ddlApplications.Items.Add(new Controls.SimpleHtml.Option("(global)", ""));
            ddlApplications.Items.AddRange(
                ApplicationCache.GetApplications(false)
                .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources, null, a.Application_Id))
                .Select(a => new Controls.SimpleHtml.Option(a.Application_Name, a.Application_Id.ToString()))
            );

            // The stored resource's application takes precedence over the query string; if both
            // are null, the value is null.
            ddlApplications.SelectedValue = ((resource == null ? null : resource.Application_Id) ?? (int?)this.ApplicationId)?.ToString();

            // The query is lazy and runs when ddlCredentials is built. It drops legacy entries and
            // keeps credentials whose type fits any of the resource's CompatibleCredentials. In
            // create mode, a throwaway instance is made for each credential only to read that
            // list.
            var validCredentials = SDK.GetCredentials(new CredentialResolutionContext(this.ApplicationId))
                .Where(info => info.LegacyResourceCredentialTypeName == null)
                .Select(info => new { info, types = (resourceInstance ?? (SecureResource)Activator.CreateInstance(resourceType)).CompatibleCredentials })
                .Where(a => a.types.Any(t => t.IsAssignableFrom(a.info.InstanceType)));

            var ddlCredentials = new Controls.SimpleHtml.Select(validCredentials.Select(a => new Controls.SimpleHtml.Option(a.info.QualifiedName, a.info.QualifiedName)));
            // "(anonymous)" has an empty value, which the save step turns into a null credential
            // name.
            ddlCredentials.Items.Insert(0, new Controls.SimpleHtml.Option("(anonymous)", ""));
            ddlCredentials.SelectedValue = resource?.Credential_Name;

            // The editor gets a delegate rather than a value, so it reads whichever credential is
            // selected when it asks.
            var editor = SecureResourceEditor.GetEditor(resourceType, () => ddlCredentials.SelectedValue);
            if (resourceInstance != null)
                editor.BindToInstance(resourceInstance);
            editor.EditorContext = new CredentialResolutionContext(this.ApplicationId);

            var btnSave = new Controls.ButtonLinks.PostBackButtonLink(
                "Save Resource",
                () =>
                {
                    // Users with the unscoped task choose the application from the dropdown;
                    // everyone else stays bound to the page's ApplicationId.
                    int? applicationId = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources) ? AH.ParseInt(ddlApplications.SelectedValue) : this.ApplicationId.Id;
                    // Edit mode writes into the deserialized instance; create mode starts from a
                    // new instance of the resolved type.
                    var newResourceInstance = resourceInstance ?? (SecureResource)Activator.CreateInstance(resourceType);

                    editor.WriteToInstance(newResourceInstance);

                    // The page's SecureResourceId, null in create mode, is passed last, so one
                    // call serves both create and update.
                    DB.SecureResources_CreateOrUpdateSecureResource(
                        txtName.Value,
                        AH.NullIf(txtDescription.Text, ""),
                        applicationId,
                        Domains.SecureResourceTypeCode.FromType(resourceType),
                        Persistence.SerializeToPersistedObjectXml(newResourceInstance),
                        AH.NullIf(ddlCredentials.SelectedValue, ""),
                        this.SecureResourceId);
                    // The modal closes only after the database call returns.
                    this.CloseModalWindow();
                }
            );

            // The "create..." link passes a return URL that reopens this page in the same mode
            // after a credential is made.
            this.MainContent.Add(
                new SlimFormField("Type:", resourceName),
                new SlimFormField("Name:", txtName),
                new SlimFormField("Description:", txtDescription),
                new SlimFormField("Use in application:", ddlApplications),
                editor.EditorControl,
                new SlimFormField("Credentials:",
                    new Controls.SimpleHtml.Div(ddlCredentials) { Style = "width: 80%; display: inline-block;" },
                    " ",
                    new Controls.SimpleHtml.A(SelectSecureCredentialsTypePage.BuildUrl(this.ApplicationId, resourceType, this.SecureResourceId != null ? BuildUrl(this.SecureResourceId.Value) : BuildUrl(resourceType, this.ApplicationId)), "create...")
                ),
                new ActionButtonContainer(
                    btnSave,
                    new Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
