/*
 * Hosts an action's extension editor inside a modal form and surrounds it with the settings every
 * action shares: provider, server, source and target directories, timeout, retry count, execution
 * flags and configuration profile. One of the Initialize overloads must run before the control
 * tree is built, because CreateChildControls reads the editor context and the extension type. On
 * the first request, the Load handler copies the stored action row and the deserialized extension
 * into the fields. On save, CreateExtensionFromExtensionEditor overlays the host's fields onto the
 * object built by the inner editor. SaveExtension then writes that object, together with the
 * row-level flags, through DB.Plans_CreateOrUpdateAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Pairs with an ActionEditorBase, which is either the action's own editor or the
    /// reflection-based GenericActionEditor below, and supplies the shared fields the inner editor
    /// does not draw.
    /// </summary>
    internal sealed class ActionEditorHost : ExtensionEditorHostBase<ActionBase>
    {
        /// <summary>
        /// Set by either Initialize overload and handed to the base through CreateEditorContext;
        /// CreateChildControls dereferences it, so building the controls before initializing fails.
        /// </summary>
        private ActionEditorContext editorContext;
        /// <summary>
        /// The stored row being edited; it stays null when a new action is created, so Load skips
        /// row-based filling and the save passes a null sequence.
        /// </summary>
        private ActionGroupActions_Extended action;

        private FileBrowserTextBox txtSourceDirectory;
        private FileBrowserTextBox txtTargetDirectory;
        private ValidatingTextBox txtTimeout;
        private CheckBox chkResumeNextOnFailure;
        private CheckBox chkActionDisabled;
        private ValidatingTextBox txtRetryCount;
        private CheckBox chkLogErrorsAsWarnings;
        private SelectList ddlConfigurationProfiles;

        private ActionServerPicker ddlServer;
        private ActionProviderPicker ddlProvider;

        /// <summary>
        /// Deferred until first read, so the reflection lookup runs at most once and sees
        /// ExtensionType as set by initialization.
        /// </summary>
        private Lazy<string> getProviderTypeCode;
        private Div ctlAdvancedOptions;
        private Div ctlShowAdvancedOptions;

        public ActionEditorHost()
        {
            this.Load += this.ActionEditorHost_Load;
            // Example: an action deriving from ProviderBasedAction<SourceControlProviderBase>
            // yields ProviderTypes.SourceControl, while an action with no such ancestor yields
            // null, which hides the provider field and skips provider handling on save.
            this.getProviderTypeCode = new Lazy<string>(() =>
            {
                Type extensionType = this.ExtensionType;
                if (extensionType == null)
                    return null;

                // An empty array means the type has no ProviderBasedAction<> ancestor.
                var typeParameters = extensionType.GetGenericArgumentsFromAncestor(typeof(ProviderBasedAction<>));
                if (typeParameters.Length == 0)
                    return null;

                // Only the source control provider base maps to a code; any other type argument
                // gives null.
                return AH.Switch<Type, string>(typeParameters[0])
                    .Case(typeof(SourceControlProviderBase), ProviderTypes.SourceControl)
                    .Default(null)
                    .End();
            });
        }

        protected override string FriendlyExtensionComponentName => "Action";
        /// <summary>
        /// Narrows the base editor to the action editor type so its label and display flags can be
        /// read.
        /// </summary>
        private ActionEditorBase ExtensionEditor => (ActionEditorBase)base.ExtensionEditor;
        private string ProviderTypeCode => this.getProviderTypeCode.Value;

        /// <summary>
        /// Loads an existing action: the row is kept for Load and SaveExtension, and its
        /// configuration XML becomes the extension.
        /// </summary>
        public void Initialize(ActionGroupActions_Extended action, ActionEditorContext editorContext)
        {
            this.editorContext = editorContext;
            this.action = action;

            this.InitializeExisting(action.Action_Configuration);
        }
        /// <summary>
        /// Starts a new action of the given type, so no row is kept.
        /// </summary>
        public void Initialize(Type actionType, ActionEditorContext editorContext)
        {
            this.editorContext = editorContext;
            this.InitializeNew(actionType);
        }

        protected override void CreateChildControls()
        {
            // The default item has an empty value, which parses to a null profile id on save.
            this.ddlConfigurationProfiles = new SelectList
            {
                Items = { new SelectListItem("Extension Default", string.Empty) }
            };
            // Profiles are looked up by the configurer's full type name joined to the assembly's
            // short name, e.g. "Ns.Configurer,MyExtension"; each becomes an item with the profile
            // name as text and its id as value.
            var configurerType = this.ExtensionType.Assembly.GetCustomAttribute<ExtensionConfigurerAttribute>();
            if (configurerType != null)
            {
                this.ddlConfigurationProfiles.Items.AddRange(
                    DB.ExtensionConfiguration_GetConfigurations(
                        configurerType.ExtensionConfigurerType.FullName + "," + this.ExtensionType.Assembly.GetName().Name
                    ).Select(c => new SelectListItem(c.Profile_Name, c.ExtensionConfiguration_Id.ToString()))
                );
            }
            this.txtSourceDirectory = new FileBrowserTextBox
            {
                DefaultText = "$CurrentDirectory"
            };
            this.txtTargetDirectory = new FileBrowserTextBox
            {
                DefaultText = "$CurrentDirectory"
            };
            // The default text tells the user what an empty box means; an empty box is saved as 0.
            this.txtTimeout = new ValidatingTextBox
            {
                Type = ValidationDataType.Integer,
                DefaultText = "infinite"
            };
            this.txtRetryCount = new ValidatingTextBox
            {
                Type = ValidationDataType.Integer,
                DefaultText = "do not retry"
            };
            // A static client ID keeps the rendered id exactly "bm-action-server-id".
            this.ddlServer = new ActionServerPicker
            {
                ID = "bm-action-server-id",
                ClientIDMode = ClientIDMode.Static,
                EnvironmentId = this.editorContext.EnvironmentId,
                ServerId = this.editorContext.Server?.Server_Id,
                ServerVariableName = this.editorContext.ServerVariableName
            };
            var serverValidator = new StyledCustomValidator();
            // When the plan sets its own server or server variable, the picker offers to inherit
            // it and no server is required; otherwise the validator accepts either a server id or
            // a non-empty variable name.
            if (this.editorContext.Plan.Server_Id != null || this.editorContext.Plan.Server_Variable_Name != null)
            {
                //plan server override
                this.ddlServer.ShowInherited = true;
                serverValidator.Visible = false;
            }
            else
            {
                serverValidator.ServerValidate += (s, e) => e.IsValid = this.ddlServer.ServerId != null || !string.IsNullOrEmpty(this.ddlServer.ServerVariableName);
            }

            this.ddlProvider = new ActionProviderPicker
            {
                ProviderTypeCode = this.ProviderTypeCode,
                ApplicationId = editorContext.ApplicationId,
                ProviderId = editorContext.ProviderId
            };
            this.chkResumeNextOnFailure = new CheckBox { Text = "Resume next on failure" };
            this.chkActionDisabled = new CheckBox { Text = "Disable this action" };
            this.chkLogErrorsAsWarnings = new CheckBox { Text = "Log errors as warnings" };

            // Plans_Manage rights for this application and environment; without them a notice is
            // shown and the save button is hidden.
            var securityCredentialsEditable = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_Manage, null, editorContext.ApplicationId, editorContext.EnvironmentId);
            var actionModificationEditable = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_Manage, null, editorContext.ApplicationId, editorContext.EnvironmentId);

            // The profile field is shown only when profiles exist beyond the default item, and the
            // timeout field only where the editor asks for it.
            this.ctlAdvancedOptions = new Div(
                new SlimFormField("Config profile:", this.ddlConfigurationProfiles)
                {
                    Visible = this.ddlConfigurationProfiles.Items.Count > 1,
                    HelpText = "Configuration profiles are typically used for machine or environment-specific settings, such as disk locations of build tools. Profiles can be created on the Admin->Extensions->Extension page."
                },
                new SlimFormField("Timeout (seconds):", this.txtTimeout) { Visible = this.ExtensionEditor.DisplayTimeout },
                new SlimFormField("Retry count:", this.txtRetryCount),
                new SlimFormField("Execution options:", new Div(this.chkActionDisabled), new Div(this.chkLogErrorsAsWarnings), new Div(this.chkResumeNextOnFailure))
            )
            {
                // Starts hidden; the client script or the Load handler reveals it, and a required
                // ID gives the script a ClientID to target.
                Style = "display: none;",
                IsIdRequired = true
            };
            this.ctlShowAdvancedOptions = new Div(
                new Span("[show all options]")
            )
            {
                Class = "advanced-action-options",
                IsIdRequired = true
            };

            // Controls render in this order; the closing script hides the "[show all options]"
            // span on click, slides the advanced block open, and then triggers modalResize on
            // window so the modal can refit.
            this.Controls.Add(new Control[] {
                new InfoBox(InfoBoxType.Normal, new P("Though fields below may appear to be editable, you do not have the necessary privileges to save the settings for this action."))
                {
                    Visible = !securityCredentialsEditable
                },
                new SlimFormField(
                    AH.Switch<string, string>(this.ProviderTypeCode, StringComparer.OrdinalIgnoreCase)
                        .Case(ProviderTypes.IssueTracking, "Issue tracker:")
                        .Case(ProviderTypes.SourceControl, "Source control:")
                        .Default("Provider:")
                        .End(),
                    this.ddlProvider,
                    this.ddlProvider.CreateValidator()
                )
                {Visible = this.ProviderTypeCode != null },
                new SlimFormField(this.ExtensionEditor.ServerLabel, this.ddlServer, serverValidator)
                {
                    Visible = typeof(AgentBasedActionBase).IsAssignableFrom(this.ExtensionType)
                },
                new SlimFormField(this.ExtensionEditor.SourceDirectoryLabel, this.txtSourceDirectory) { Visible = this.ExtensionEditor.DisplaySourceDirectory },
                new SlimFormField(this.ExtensionEditor.TargetDirectoryLabel, this.txtTargetDirectory) { Visible = this.ExtensionEditor.DisplayTargetDirectory },
                this.ExtensionEditor,
                this.ctlAdvancedOptions,
                ctlShowAdvancedOptions,
                new ActionButtonContainer(
                    this.SaveButton,
                    new CloseModalButtonLink { InnerText = !securityCredentialsEditable && actionModificationEditable ? "Close" : "Cancel" }
                ),
                new Privobex.Web.Controls.RenderJQueryDocReadyDelegator(w => w.Write(
                    "$('#{0} span').click(function(){{$(this).css('display','none');$('#{1}').slideDown({2});}});",
                    this.ctlShowAdvancedOptions.ClientID,
                    this.ctlAdvancedOptions.ClientID,
                    "{ complete:function(){$(window).trigger('modalResize');} }"
                ))
            });

            // The fields stay editable, but without rights the form cannot be submitted.
            if (!securityCredentialsEditable)
            {
                this.SaveButton.Visible = false;
            }
        }
        /// <summary>
        /// The inner editor builds the extension from its own fields, and the host then writes only
        /// the shared values whose fields are displayed.
        /// </summary>
        protected override ActionBase CreateExtensionFromExtensionEditor()
        {
            var extension = ((ExtensionEditorBase<ActionBase>)this.ExtensionEditor).CreateFromForm();
            // Empty or non-numeric input parses to null and is saved as 0, which the box shows as
            // "infinite"; on load a 0 is turned back into an empty box, so the round trip is
            // stable. Where the editor does not display the box, the timeout is the editor's.
            if (this.ExtensionEditor.DisplayTimeout)
                extension.Timeout = AH.ParseInt(this.txtTimeout.Text).GetValueOrDefault();
            // Hidden directory boxes leave the inner editor's values in place.
            if (extension is AgentBasedActionBase agentAction)
            {
                if (this.ExtensionEditor.DisplaySourceDirectory)
                    agentAction.OverriddenSourceDirectory = this.txtSourceDirectory.Text;
                if (this.ExtensionEditor.DisplayTargetDirectory)
                    agentAction.OverriddenTargetDirectory = this.txtTargetDirectory.Text;
            }

            // A non-null code means the type has a provider-based ancestor; an unset provider is
            // stored as 0, and Load turns 0 back into null, so an empty choice round-trips.
            if (this.ProviderTypeCode != null)
            {
                var providerBasedAction = (ProviderBasedAction)extension;
                providerBasedAction.ProviderId = this.ddlProvider.ProviderId ?? default;
                providerBasedAction.ProviderName = this.ddlProvider.ProviderName;
            }

            return extension;
        }

        /// <summary>
        /// Gathers the row-level settings and the serialized extension and writes them in one call.
        /// </summary>
        protected override void SaveExtension()
        {
            var actionObject = this.Extension;
            // Non-agent actions are saved with no server.
            int? serverId = null;
            string serverVariableName = null;
            if (actionObject is AgentBasedActionBase)
            {
                serverId = this.ddlServer.ServerId;
                serverVariableName = this.ddlServer.ServerVariableName;
            }

            int? targetServerId = null;
            string targetServerVariableName = null;
            // Dual-agent editors supply their own source server, which replaces the picker's
            // value, plus a target server.
            if (this.ExtensionEditor is IDualAgentActionEditor dae)
            {
                serverId = dae.SourceServerId;
                serverVariableName = dae.SourceServerVariableName;
                targetServerId = dae.TargetServerId;
                targetServerVariableName = dae.TargetServerVariableName;
            }

            // Null long or short descriptions are stored as empty strings.
            var description = actionObject.GetActionDescription();

            // Sequence is null for a new action; a blank or non-numeric retry count is saved as 0,
            // and the default profile's empty value is saved as a null id.
            DB.Plans_CreateOrUpdateAction(
                Action_Id: this.editorContext.Plan.ActionGroup_Id,
                Action_Sequence: this.action?.Action_Sequence,
                Server_Id: serverId,
                Server_Variable_Name: serverVariableName,
                Action_Description: description.LongDescription?.ToString() ?? "",
                ResumeNextOnFailure_Indicator: this.chkResumeNextOnFailure.Checked,
                Configuration_Xml: Persistence.SerializeToPersistedObjectXml(actionObject),
                Action_NameFormat: description.ShortDescription?.ToString() ?? "",
                Active_Indicator: !this.chkActionDisabled.Checked,
                Retry_Count: AH.ParseInt(this.txtRetryCount.Text).GetValueOrDefault(),
                Log_Failure_As_Warning_Indicator: this.chkLogErrorsAsWarnings.Checked,
                Target_Server_Id: targetServerId,
                Target_Server_Variable_Name: targetServerVariableName,
                ExtensionConfiguration_Id: AH.ParseInt(this.ddlConfigurationProfiles.SelectedValue)
            );
        }
        /// <summary>
        /// The base receives the same context given to Initialize.
        /// </summary>
        protected override ExtensionEditorContext CreateEditorContext() => this.editorContext;
        /// <summary>
        /// Used when the action type has no editor of its own.
        /// </summary>
        protected override ExtensionEditorBase<ActionBase> CreateGenericExtensionEditor(Type extensionType)
        {
            return new GenericActionEditor(extensionType);
        }

        /// <summary>
        /// Child controls are built first so every field exists before it is filled; on postbacks
        /// nothing is filled here, so posted and view-state values are kept.
        /// </summary>
        private void ActionEditorHost_Load(object sender, EventArgs e)
        {
            this.EnsureChildControls();

            if (!this.Page.IsPostBack)
            {
                // The directory boxes are filled only when the editor displays them, matching the
                // save side.
                if (typeof(AgentBasedActionBase).IsAssignableFrom(this.ExtensionType) && this.Extension != null)
                {
                    var actionBaseAction = (AgentBasedActionBase)this.Extension;
                    if (this.ExtensionEditor.DisplaySourceDirectory)
                        this.txtSourceDirectory.Text = actionBaseAction.OverriddenSourceDirectory;
                    if (this.ExtensionEditor.DisplayTargetDirectory)
                        this.txtTargetDirectory.Text = actionBaseAction.OverriddenTargetDirectory;
                }

                // Server settings come from the row, not the extension, because they are saved as
                // row columns.
                if (this.ExtensionEditor is IDualAgentActionEditor dualAgentEditor && this.action != null)
                {
                    dualAgentEditor.SourceServerId = this.action.Server_Id;
                    dualAgentEditor.SourceServerVariableName = this.action.Server_Variable_Name;
                    dualAgentEditor.TargetServerId = this.action.Target_Server_Id;
                    dualAgentEditor.TargetServerVariableName = this.action.Target_Server_Variable_Name;
                }

                // These checks run before the assignments below, so the controls still hold their
                // fresh defaults; e.g. a stored retry count of 3 opens the advanced block and
                // hides the link.
                if (this.action != null)
                {
                    //only show basic options if all values are defaults (or profile is a default option)
                    if (this.chkActionDisabled.Checked != !this.action.Active_Indicator ||
                        this.chkResumeNextOnFailure.Checked != this.action.ResumeNextOnFailure_Indicator ||
                        this.Extension.Timeout != 0 ||
                        this.action.Retry_Count != 0 ||
                        this.chkLogErrorsAsWarnings.Checked != this.action.LogFailureAsWarning_Indicator ||
                        (this.ddlConfigurationProfiles.Items.Count > 1 && this.ddlConfigurationProfiles.SelectedValue != this.action.ExtensionConfiguration_Id.ToString())
                    )
                    {
                        this.ctlShowAdvancedOptions.Style = "display:none;";
                        this.ctlAdvancedOptions.Style = "display:block;";
                    }

                    // Row values are copied after the check so that the check compares against
                    // defaults.
                    this.chkActionDisabled.Checked = !this.action.Active_Indicator;
                    this.chkResumeNextOnFailure.Checked = this.action.ResumeNextOnFailure_Indicator;
                    // Timeout is filled only where the editor displays it; otherwise the box is
                    // hidden and neither shown nor read.
                    if (this.ExtensionEditor.DisplayTimeout)
                        this.txtTimeout.Text = this.Extension.Timeout > 0 ? this.Extension.Timeout.ToString() : string.Empty;
                    // 0 is shown as an empty box, which displays the "do not retry" hint.
                    this.txtRetryCount.Text = this.action.Retry_Count > 0 ? this.action.Retry_Count.ToString() : string.Empty;
                    this.chkLogErrorsAsWarnings.Checked = this.action.LogFailureAsWarning_Indicator;
                    // An id without a value turns into an empty string and so selects the default
                    // item.
                    this.ddlConfigurationProfiles.SelectedValue = this.action.ExtensionConfiguration_Id.ToString();
                }

                if (this.Extension is ProviderBasedAction providerBasedAction)
                {
                    // NullIf maps 0 and empty values back to "nothing selected" for the picker.
                    this.ddlProvider.ProviderId = providerBasedAction.ProviderId.NullIf(0);
                    this.ddlProvider.ProviderName = providerBasedAction.ProviderName.NullIf(string.Empty);
                }
            }
        }

        /// <summary>
        /// Expects the extension's assembly to carry the configurer attribute; the URL returns to
        /// the current raw URL.
        /// </summary>
        private string GetConfigurerUrl(ActionBase extension)
        {
            var configurerType = extension.GetType().Assembly.GetCustomAttribute<ExtensionConfigurerAttribute>();
            return EditConfigurationProfilePage.BuildUrl(configurerType.ExtensionConfigurerType, this.Page.Request.RawUrl);
        }

        /// <summary>
        /// Adapts GenericExtensionEditor to the ActionEditorBase shape this host casts to,
        /// delegating binding and creation to the inner editor.
        /// </summary>
        private sealed class GenericActionEditor : ActionEditorBase
        {
            private GenericExtensionEditor<ActionBase> _inner;

            public GenericActionEditor(Type actionType)
            {
                this._inner = new GenericExtensionEditor<ActionBase>(actionType);
                // The inner editor is added during Init, so it joins the control tree before later
                // lifecycle stages such as Load and view state handling.
                this.Init += (s, e) => this.Controls.Add(this._inner);
            }

            public override void BindToForm(ActionBase extension)
            {
                this._inner.BindToForm(extension);
            }
            public override ActionBase CreateFromForm()
            {
                return this._inner.CreateFromForm();
            }
        }
    }
}
