/*
 * Hosts the editor for creating or editing a provider. Initialize either loads a stored provider
 * by ID or starts from a provider type. CreateChildControls then builds the name box, the server
 * list, the type's own extension editor, a command-line logging option and the action buttons.
 * Test Connection builds a provider from the unsaved form, binds it to an agent for the selected
 * server and reports the result in an info box. SaveExtension writes the form through one
 * create-or-update call and keeps the returned ID, so later saves through this instance update the
 * same row.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public class ProviderEditorHost : ExtensionEditorHostBase<ProviderBase>
    {
        /// <summary>
        /// Zero until a stored provider is loaded or the first save returns an ID; SaveExtension
        /// passes zero as null, which makes the save a create.
        /// </summary>
        private int providerId;
        /// <summary>
        /// The stored row when editing an existing provider. It is null for a new one, and
        /// CreateChildControls uses that to choose defaults for the name and server.
        /// </summary>
        private Providers provider = null;

        private InfoBox ctlNotAvailable;
        private InfoBox ctlTestMessage;
        private ValidatingTextBox txtName;
        private PostBackButtonLink btnTestConnection;
        private DropDownList ddlServers;
        private CheckBox chkLogCommandLineArguments;

        public int ProviderId
        {
            get
            {
                return this.providerId;
            }
        }
        public string ProviderName
        {
            get
            {
                // Before CreateChildControls has run the text box is null, so this returns the
                // placeholder instead of throwing.
                return this.txtName?.Text ?? "(unknown)";
            }
        }
        public string ProviderTypeCode
        {
            get
            {
                // ExtensionType stays null until one of the Initialize paths has run.
                if (this.ExtensionType == null)
                    throw new InvalidOperationException("Not initialized.");

                return Util.Providers.GetProviderTypeCode(this.ExtensionType);
            }
        }

        protected override string FriendlyExtensionComponentName => "Provider";

        public void Initialize(int providerId, Type providerType)
        {
            // At least one of a positive ID or a type is required. When both are given, the type
            // is still validated, but the ID wins and the stored provider is loaded.
            if (providerId <= 0 && providerType == null)
                throw new ArgumentOutOfRangeException("providerId");

            if (providerType != null)
            {
                // Only concrete subclasses of ProviderBase are accepted.
                if (!providerType.IsSubclassOf(typeof(ProviderBase)) || providerType.IsAbstract)
                    throw new ArgumentException("Invalid provider type.");
            }

            if (providerId > 0)
            {
                this.providerId = providerId;
                this.provider = DB.Providers_GetProvider(providerId);
                if (this.provider == null)
                    throw new ArgumentException("Invalid provider ID.");

                // An existing provider is rebuilt from its stored configuration, not from
                // providerType.
                this.InitializeExisting(this.provider.Provider_Configuration);
            }
            else
            {
                this.InitializeNew(providerType);
            }
        }

        protected override void CreateChildControls()
        {
            this.ctlTestMessage = new InfoBox() { Visible = false };
            this.ctlNotAvailable = new InfoBox() { BoxType = InfoBoxType.Warning, Visible = false };
            // A new provider's name defaults to its type's DisplayNameAttribute, so a new provider
            // type must carry that attribute; an existing provider shows its stored name.
            this.txtName = new ValidatingTextBox() { MaxLength = 50, Required = true, Text = this.provider == null ? this.ExtensionType.GetCustomAttribute<DisplayNameAttribute>().DisplayName : this.provider.Provider_Name };
            this.btnTestConnection = new PostBackButtonLink() { Class = "button solid grey", CausesValidation = false, InnerText = "Test Connection" };
            this.btnTestConnection.Click += this.btnTestConnection_Click;

            // Each item's value is the server ID as text, which the test and save paths read back
            // with int.Parse; only servers whose type code is ServerTypeCodes.Server are listed.
            this.ddlServers = new DropDownList { AutoPostBack = true };
            this.ddlServers.Items.AddRange(
                DB.Servers_GetServers((YNIndicator)YN.Yes)
                .Where(s => s.ServerType_Code == ServerTypeCodes.Server)
                .Select(s => new ListItem(s.Server_Name, s.Server_Id.ToString())).ToArray()
            );

            this.chkLogCommandLineArguments = new CheckBox
            {
                Text = "Log command line arguments",
                Checked = this.Extension != null && this.Extension.LogCommandLineArguments
            };

            // A stored server choice is restored; otherwise the first listed server is
            // preselected, so the later int.Parse of SelectedValue has a value to read.
            if (this.provider != null && this.provider.ExecuteOn_Server_Id.HasValue)
                this.ddlServers.SelectedValue = this.provider.ExecuteOn_Server_Id.ToString();
            else
                this.ddlServers.SelectedIndex = 0;

            // The type-specific editor sits between the server field and the options field;
            // SourceControlProviderEditorHost finds it by index and inserts its repositories field
            // just after it.
            this.Controls.Add(
                this.ctlNotAvailable,
                this.ctlTestMessage,
                new SlimFormField("Name:", this.txtName),
                new SlimFormField("Server:", this.ddlServers),
                this.ExtensionEditor,
                new SlimFormField("Options:", this.chkLogCommandLineArguments)
                {
                    Visible = this.ShouldDisplayCommandLineBox(),
                },
                new ActionButtonContainer(
                    this.btnTestConnection,
                    SaveButton,
                    new CloseModalButtonLink()
                )
            );
        }

        private bool ShouldDisplayCommandLineBox()
        {
            // Editors not derived from ProviderEditorBase never show the option. An explicit true
            // or false from the editor wins; when the editor leaves it null, the option is shown
            // only for source control provider types.
            if (!(this.ExtensionEditor is ProviderEditorBase editor))
                return false;

            return
                editor.DisplayLogCommandLineArgumentsCheckBox2 ??
                this.ExtensionType.IsSubclassOf(typeof(Privobex.BuildMaster.Extensibility.Providers.SourceControl.SourceControlProviderBase));
        }

        /// <summary>
        /// The button has CausesValidation set to false, so a connection can be tested before the
        /// name and other fields pass validation. The provider is built from the current unsaved
        /// form, and both the provider and the agent are disposed before the result is shown.
        /// </summary>
        private void btnTestConnection_Click(object sender, EventArgs e)
        {
            this.ctlTestMessage.Visible = true;

            try
            {
                using (var provider = this.CreateExtensionFromExtensionEditor())
                using (var agent = BuildMasterAgent.Create(int.Parse(this.ddlServers.SelectedValue)))
                {
                    // The agent is created for the server picked in the drop-down, so the same
                    // provider settings are checked from that server.
                    provider.SetAgent(AgentBase.FromAgent(agent), false);
                    provider.ValidateConnection();
                }

                this.ctlTestMessage.Controls.Add(new LiteralControl("Connection successful!"));
                this.ctlTestMessage.BoxType = InfoBoxType.Success;
            }
            catch (ConnectionException ex)
            {
                // Connection and provider failures are reported with their message only; only the
                // general case below is also logged, with its stack trace.
                this.ctlTestMessage.Controls.Add(new LiteralHtml("Unable to connect. " + ex.Message, true));
                this.ctlTestMessage.BoxType = InfoBoxType.Error;
            }
            catch (ProviderException ex)
            {
                this.ctlTestMessage.Controls.Add(new LiteralHtml("Provider error. " + ex.Message, true));
                this.ctlTestMessage.BoxType = InfoBoxType.Error;
            }
            catch (Exception ex)
            {
                var message = "An unexpected error occurred while attempting to connect. " + ex.Message;
                this.ctlTestMessage.Controls.Add(new LiteralHtml(message, true));
                this.ctlTestMessage.BoxType = InfoBoxType.Error;

                Logger.Log(
                    MessageLevel.Error,
                    message,
                    "Connection Test",
                    ex.StackTrace
                );
            }
        }

        protected override void SaveExtension()
        {
            var sc = this.CreateExtensionFromExtensionEditor();
            // The checkbox is not part of the type's own editor, so its value is copied onto the
            // extension before it is serialized.
            sc.LogCommandLineArguments = this.chkLogCommandLineArguments.Checked;

            // The ID is passed as null while it is still zero, so the call creates a row; the
            // returned ID is stored so that a later save through this instance updates that row
            // instead of adding another.
            this.providerId = (int)DB.Providers_CreateOrUpdateProvider(
                this.ProviderId == 0 ? default(int?) : this.ProviderId,
                Util.Providers.GetProviderTypeCode(this.ExtensionType),
                int.Parse(this.ddlServers.SelectedValue),
                this.txtName.Text,
                sc.ToString(),
                Persistence.SerializeToPersistedObjectXml(sc),
                YN.No
            );
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            // Ensures that CreateChildControls has been called, setting up the ddlServers variable
            this.EnsureChildControls();

            // The context receives the server drop-down control itself, not a copy of its selected
            // value.
            return new ProviderEditorContext(this.ddlServers);
        }
    }
}
