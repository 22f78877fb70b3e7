/*
 * Shows a modal form that creates a new webhook or edits an existing one. When WebhookId is given,
 * the page loads the stored record and deserializes its configuration into a Webhook instance. It
 * then binds the editor for that type to the instance; otherwise it binds a fresh instance of
 * WebhookType. The shared fields (name, application, plan, active) appear above the type-specific
 * editor. Save writes the editor into a new instance, serializes it and passes the current
 * WebhookId to create-or-update. Privileges are checked on entry against the stored or requested
 * application, and again on save if the application changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Webhooks;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks
{
    [ModalPage( MinimumHeight = 400 )]
    [PageTitle( "Create Webhook" )]
    [CanonicalUrl( "/administration/webhooks/edit" )]
    internal sealed class EditWebhookPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// A value here puts the page in edit mode; without it the page creates a new webhook.
        /// </summary>
        [QueryStringArgument( IsOptional = true )]
        public int? WebhookId { get; set; }
        /// <summary>
        /// Create mode uses this without a null check, so a create URL must supply it. Edit mode
        /// overwrites it with the runtime type of the stored configuration.
        /// </summary>
        [QualifiedTypeQueryStringArgument( IsOptional = true )]
        public Type WebhookType { get; set; }
        /// <summary>
        /// When set, the new hook is pinned to this application: the picker is hidden and the
        /// application's name is shown in its place.
        /// </summary>
        [QueryStringArgument( IsOptional = true )]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// The edit URL carries only the ID, because the webhook type is recovered from the stored
        /// configuration.
        /// </summary>
        public static string BuildUrl( int webhookId ) => HttpArgumentProvider.BuildUrl<EditWebhookPage>( Arg( "WebhookId", webhookId ) );
        /// <summary>
        /// Create URL; it names the webhook type and may pin the hook to an application.
        /// </summary>
        public static string BuildUrl( Type webhookType, int? applicationId = null ) => HttpArgumentProvider.BuildUrl<EditWebhookPage>( Arg( "WebhookType", webhookType ), Arg( "ApplicationId", applicationId ) );

        protected override async Task CreateChildControlsAsync()
        {
            ExtensionEditor ctlEditor;
            Webhooks_Extended webhook = null;

            var txtName = new SimpleInput()
            {
                Required = true,
                MaxLength = 255,
                Pattern = @"^[a-zA-Z0-9\-_]+$",
                ServerValidate = ( v ) =>
                {
                    // Loads the full webhook list and compares names case-insensitively, skipping
                    // the record being edited, so re-saving an unchanged name passes. For example,
                    // naming a new hook "Deploy" fails if "deploy" already exists.
                    var webhooks = DB.Webhooks_GetWebhooks( true );
                    if ( webhooks.Any( ( Webhooks_Extended h ) => h.Webhook_Id != this.WebhookId && string.Equals( h.Webhook_Name, v, StringComparison.OrdinalIgnoreCase ) ) )
                        return new ValidationResults( false, "Webhook names must be unique." );
                    return true;
                }
            };

            var chkActive = new SimpleCheckBox()
            {
                Text = "Active",
                Checked = true
            };

            var ddlApplication = new ApplicationPicker();
            ddlApplication.Visible = !this.ApplicationId.HasValue;
            // The empty-valued "(any)" entry goes first and starts selected, so a hook can be left
            // without an application.
            ddlApplication.Items.Insert( 0, new SelectListItem( "(any)", string.Empty, true ) );
            if ( this.ApplicationId.HasValue )
                ddlApplication.SelectedApplicationId = this.ApplicationId;
            
            var txtPlan = new SimpleInput
            {
                IsIdRequired = true,
                DefaultText = "default",
                AutoCompleteValues = Privobex.BuildMaster.Rafts.RaftItems.GetItems( default, Privobex.Extensibility.RaftRepositories.RaftItemType.Plan ).Select( p => p.Name ).OrderBy( p => p ).ToList(),

                ServerValidate = s =>
                {
                    // A blank plan is accepted only when an application is selected.
                    // ServerValidateIfNullOrEmpty is set so this check also runs for empty input.
                    if ( string.IsNullOrWhiteSpace( s ) && !ddlApplication.SelectedApplicationId.HasValue )
                        return new ValidationResults( false, "Plan is required for system-level hooks." );

                    return true;
                },

                ServerValidateIfNullOrEmpty = true
            };


            if ( this.WebhookId.HasValue )
            {
                // A missing record ends the request with a 404 rather than showing an empty form.
                webhook = await new Context( false ).Webhooks_GetWebhookAsync( this.WebhookId );
                if ( webhook == null )
                    throw new HttpException( 404, string.Format( "Webhook ID={0} not found.", this.WebhookId ) );

                this.Title = "Edit " + webhook.Webhook_Name + " Webhook";

                // The stored XML decides the concrete type. Copying that type into WebhookType
                // makes Save build the same type.
                var instance = (Webhook)Persistence.DeserializeFromPersistedObjectXml( webhook.Webhook_Configuration );
                ctlEditor = WebhookEditor.GetEditor( instance.GetType() );
                ctlEditor.BindToInstance( instance );
                this.WebhookType = instance.GetType();

                txtName.Value = webhook.Webhook_Name;
                txtPlan.Value = webhook.Plan_Name;
                chkActive.Checked = (bool)webhook.Active_Indicator;
                ddlApplication.SelectedApplicationId = webhook.Application_Id;
            }

            else
            {
                var displayName = this.WebhookType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;
                if ( !string.IsNullOrWhiteSpace( displayName ) )
                    this.Title = "Create " + displayName + " Webhook";

                ctlEditor = WebhookEditor.GetEditor( this.WebhookType );
                // In create mode the editor starts from a default-constructed instance of the
                // requested type.
                ctlEditor.BindToInstance( Activator.CreateInstance( this.WebhookType ) );
            }

            // The name is only displayed in place of the hidden picker. It stays empty if the
            // application lookup returns null.
            string applicationName = string.Empty;
            if ( this.ApplicationId.HasValue )
            {
                var application = await new Context( false ).Applications_GetApplicationAsync( this.ApplicationId.Value );
                applicationName = application?.Application_Name;
            }

            this.MainContent.Add(
                new AutoFormFieldTabs(),

                new SlimFormField( "Name:", txtName ),
                new SlimFormField( "Run for application:", ddlApplication, new Span( applicationName ) { Visible = this.ApplicationId.HasValue } ),
                new SlimFormField( "Plan:", txtPlan )
                {
                    HelpText = "Enter the name of a global or application-scoped deployment plan to execute when a new commit is detected in the repository. This may be left blank if the hook is scoped to a specific application."
                },
                new SlimFormField( "Active:", chkActive ),

                ctlEditor.EditorControl,

                new ActionButtonContainer
                (
                    new PostBackButtonLink
                    {
                        InnerText = "Save",
                        ClickAsync = async () =>
                        {
                            var selectedApplicationId = ddlApplication.SelectedApplicationId;
                            // In edit mode the baseline is the stored application, not the query
                            // string, so moving an existing hook to another application is
                            // detected.
                            var currentApplicationId = this.WebhookId.HasValue ? webhook.Application_Id : this.ApplicationId;
                            // Re-checks privileges only when the application changes: an unscoped
                            // hook needs administrator access, while a scoped hook needs manage
                            // rights on the target application.
                            if ( selectedApplicationId != currentApplicationId )
                            {
                                if ( selectedApplicationId == null )
                                    WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.AdministratorAccess );
                                else
                                    WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.ApplicationsManage, applicationId: selectedApplicationId );
                            }

                            // Builds a fresh instance rather than reusing the bound one, and fills
                            // it entirely from the editor's fields.
                            var instance = Activator.CreateInstance( this.WebhookType );
                            ctlEditor.WriteToInstance( instance );

                            // A plan that is blank after trimming is stored as null. A null
                            // WebhookId creates a new record; otherwise the existing one is
                            // updated.
                            await new Context( false ).Webhooks_CreateOrUpdateWebhookAsync(
                                txtName.Value.Trim(),
                                selectedApplicationId,
                                Persistence.SerializeToPersistedObjectXml( instance ),
                                chkActive.Checked,
                                AH.NullIf(txtPlan.Value.Trim(), string.Empty),
                                this.WebhookId
                            );
                            this.CloseModalWindow();
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Runs when the page is entered. For an existing hook it uses the stored application; if
        /// the hook is not found, appId is null and administrator access is required.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
            int? appId;
            if ( WebhookId != null )
                appId = DB.Webhooks_GetWebhook( WebhookId )?.Application_Id;
            else
                appId = this.ApplicationId;
            if ( appId == null )
                WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.AdministratorAccess );
            else
                WebUserContext.ValidatePrivileges( BuildMasterSecuredTask.ApplicationsManage, applicationId: appId );
        }
    }
}
