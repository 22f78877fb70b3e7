/*
 * Shows a modal form for creating a server or editing an existing one, including how its agent
 * connects. CreateChildControls loads the server and its environments, prefills the inputs, and
 * wires a save button. On save, the button serializes the agent that FauxAgentEditor builds,
 * writes it with the other fields in one database call, starts the "Server Checker" executer and
 * closes the modal. FauxAgentEditor reads any stored agent configuration back into typed agents to
 * fill its fields. It also emits jQuery that shows or hides field groups by CSS class as the
 * server type changes. MultipleEnvironmentSelector turns the chosen environment names into an id
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Local;
using Privobex.BuildMaster.Extensibility.Agents.PowerShell;
using Privobex.BuildMaster.Extensibility.Agents.Ssh;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using B = Privobex.Web.Controls.SimpleHtml.B;

using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers
{
    [CanonicalUrl("/servers/edit")]
    [ModalPage(MinimumHeight = 450, MinimumWidth = 640)]
    [PageTitle("Create Server")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageAgents)]
    internal sealed class CreateOrEditServerPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Bound from the query string; when it is null the page works in create mode, and when it
        /// is set the title changes and the rename warning appears.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ServerId { get; set; }

        /// <summary>
        /// Passing null produces a create-mode link. The credential "create..." links further down
        /// use this URL as their return address, so the user comes back to the same server after
        /// creating a credential.
        /// </summary>
        public static string BuildUrl(int? serverId = null)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditServerPage>(
                Arg("ServerId", serverId)
            );
        }

        protected override void CreateChildControls()
        {
            // One call returns both the server rows and the environments tied to it. Servers may
            // be empty, so server can be null here; every later read goes through ?. so the
            // defaults for a new server apply.
            var response = DB.Servers_GetServer(this.ServerId);
            var server = response.Servers.FirstOrDefault();

            if(this.ServerId != null)
                this.Title = "Edit Server";

            var txtServerName = new SimpleInput
            {
                Required = true,
                Value = server?.Server_Name,
                ServerValidate = v =>
                {
                    // Compares trimmed names without regard to case and skips the row with the
                    // current server's id. For example, editing server 5 named "Web01" and saving
                    // " web01 " passes, because the only match is server 5 itself. In create mode
                    // server?.Server_Id is null, so any server whose name matches fails the check.
                    if (DB.Servers_GetServers(true).Any(s => string.Equals(s.Server_Name.Trim(), v.Trim(), StringComparison.OrdinalIgnoreCase) && s.Server_Id != server?.Server_Id))
                        return new ValidationResults(false, "Servers must have a unique name.");

                    // Runs only once the name is known to be unique, and defers the remaining
                    // format rules to CommonNameValidator.Server.
                    return CommonNameValidator.Server(v);
                }
            };
            // The editor receives the name input itself rather than its value, so that at save
            // time it can use the name as the host when the Hostname box is empty.
            var ctlAgentEditor = new FauxAgentEditor(server, txtServerName);
            // When the server is new, the defaults are active, errors logged and not restricted.
            var chkActive = new SimpleCheckBox { Text = "Server is active", Checked = server?.Active_Indicator ?? true };
            var chkLogServerErrors = new SimpleCheckBox { Text = "Log errors when this server is not accessible", Checked = server?.LogServerErrors_Indicator ?? true };
            var chkRestrictServerEnvironments = new SimpleCheckBox { Text = "Restrict execution on this server to associated environments", Checked = server?.Restricted_Indicator ?? false };
            // Preselects the environments that the server lookup returned; the selector itself
            // lists every environment.
            var txtEnvironments = new MultipleEnvironmentSelector(response.Environments_Extended);

            // Stays hidden until a save attempt throws.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false };

            // All values are read inside the handler, at postback, so they reflect what the user
            // submitted rather than the prefilled values.
            var btnSave = new PostBackButtonLink("Save Server", () => {
                try
                {
                    // A null id makes the call create a server; any other value updates that
                    // server.
                    var id = this.ServerId;
                    var name = txtServerName.Value.Trim();
                    // Reading Agent can throw, for example when the PowerShell temp path is empty
                    // or an AES key does not parse. The catch below turns that into a visible
                    // error, and nothing is written.
                    var agentConfig = Persistence.SerializeToPersistedObjectXml(ctlAgentEditor.Agent);
                    var activeInd = chkActive.Checked;
                    var restrictedInd = chkRestrictServerEnvironments.Checked;
                    var logErrorsInd = chkLogServerErrors.Checked;
                    var environmentIdCsv = txtEnvironments.SelectedEnvironmentIdsCsv;

                    DB.Servers_CreateOrUpdateServer(name, agentConfig, activeInd, restrictedInd, environmentIdCsv, null, logErrorsInd, id);
                    // Runs only after the write succeeds, so the checker sees the saved
                    // configuration.
                    ServiceUtil.RunExecuter("Server Checker");

                    // Reached only when nothing above threw. On failure the modal stays open with
                    // its inputs intact and shows the message.
                    this.CloseModalWindow();
                }
                catch(Exception ex){
                    ctlError.Controls.Add(new P("An error occurred saving the agent: " + ex.Message));
                    ctlError.Visible = true;
                }
                
            });

            // Controls render in this order. The Restriction field is hidden unless server
            // restrictions are enforced in config, yet its checkbox value is still read and saved
            // either way.
            this.MainContent.Add(
                ctlError,
                new InfoBox(InfoBoxType.Warning, new B("Renaming a server may break plans. "), "Plans target reference servers by name, so renaming an server without editing your plans may cause errors.") { Visible = this.ServerId != null },
                new SlimFormField("Name:", txtServerName),
                ctlAgentEditor,
                new SlimFormField("Active:", chkActive) { HelpText = (LiteralHtml)"A server that is marked as inactive will not be initialized during an execution and will not be automatically updated by BuildMaster." },
                new SlimFormField("Error logging:", chkLogServerErrors),
                new SlimFormField("Environments:", txtEnvironments),
                new SlimFormField("Restriction:", chkRestrictServerEnvironments) { Visible = BuildMasterConfig.Agents.EnforceServerRestrictions, HelpText = (LiteralHtml)"If restricted, targeting this server directly or through a server variable in the context of any environments not listed above will cause deployments to fail." },
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// A tag box that offers every environment name as a tag and converts the selected names
        /// back into ids for saving.
        /// </summary>
        private sealed class MultipleEnvironmentSelector : TagTextBox
        {
            /// <summary>
            /// Built from the full environment list. ToDictionary throws if two environments share
            /// a name.
            /// </summary>
            private readonly Dictionary<string, int> environmentNameToIdMap;

            public MultipleEnvironmentSelector(IEnumerable<Data.Tables.Environments_Extended> selectedEnvironments = null)
            {
                // A null argument becomes an empty array, so nothing is preselected.
                selectedEnvironments = selectedEnvironments ?? new Data.Tables.Environments_Extended[0];
                var allEnvs = DB.Environments_GetEnvironments();
                this.Tags = allEnvs.Select(s => s.Environment_Name);
                this.SelectedTags.AddRange(selectedEnvironments.Select(s => s.Environment_Name));
                this.DefaultText = "Select environments...";
                this.environmentNameToIdMap = allEnvs.ToDictionary(s => s.Environment_Name, s => s.Environment_Id);
            }

            /// <summary>
            /// Maps each selected name to its id, so "Dev" with id 1 and "Prod" with id 4 become
            /// "1,4". No selection gives an empty string, and a tag missing from the map throws
            /// KeyNotFoundException.
            /// </summary>
            public string SelectedEnvironmentIdsCsv => string.Join(",", base.SelectedTags.Select(tag => this.environmentNameToIdMap[tag].ToString()));
        }

        /// <summary>
        /// Holds one server's agent settings for four server types. The inputs for every type are
        /// always built, and the client script only hides the groups that do not apply.
        /// </summary>
        private sealed class FauxAgentEditor : Privobex.Web.Controls.SimpleHtml.Div
        {
            /// <summary>
            /// Serves both as the port placeholder shown for Windows agents and as the value used
            /// when the port box is empty.
            /// </summary>
            public const int PrivobexDefaultPort = 46336;

            private SimpleInput txtServerName;
            private SimpleInput txtHost;
            private SimpleInput txtPort;
            private SimpleCheckBox chkRequireSsl;
            private SimpleInput txtEncryptionKey;
            private SimpleInput txtSshTempPath;
            private SelectList ddlEncryptionType;
            private SelectList ddlAgentType;
            private SelectList ddlSshCredentials;
            private SelectList ddlPsCredentials;
            private SimpleInput txtWsManUrl;
            private SimpleInput txtPsTempPath;
            private SimpleInput txtInstanceId;
            /// <summary>
            /// Copied from a stored TcpAgent and written back unchanged, because no input edits it.
            /// </summary>
            private string legacyConfiguration;

            public FauxAgentEditor(Data.Tables.Servers server, SimpleInput txtServerName)
            {
                this.txtServerName = txtServerName;

                // All three helpers deserialize the same stored XML and cast it with as. A type
                // that does not match yields null instead of throwing, and an empty configuration
                // yields null for all three.
                var tcpAgent = TryGetTcpAgent(server?.Agent_Configuration);
                var ssh = TryGetSshAgent(server?.Agent_Configuration);
                var ps = TryGetPowerShellAgent(server?.Agent_Configuration);

                this.txtHost = new SimpleInput {
                    Value = tcpAgent?.HostName ?? ssh?.AgentHostName,
                    DefaultText = "Copy from server name"
                };
                // When neither agent supplies a port, the nullable int prints as an empty string,
                // so the box stays blank and shows the placeholder that the script sets.
                this.txtPort = new SimpleInput {
                    IsIdRequired = true,
                    Type = ValidationType.Integer,
                    Value = (tcpAgent?.Port ?? ssh?.Port).ToString()
                };
                this.txtInstanceId = new SimpleInput
                {
                    Value = tcpAgent?.InstanceId
                };

                this.ddlAgentType = new SelectList(
                    new SelectListItem("Windows (Agent-based)", "windows"),
                    new SelectListItem("Local Server (i.e. " + Environment.MachineName + ")", "local"),
                    new SelectListItem("Linux/SSH (Agentless)", "ssh"),
                    new SelectListItem("PowerShell (Agentless)", "ps")
                );
                
                // For an existing server the type follows whichever typed agent was recovered. Any
                // configuration that is none of the three, including an empty one, selects
                // "local".
                if (server != null)
                {
                    if (tcpAgent != null){
                        this.ddlAgentType.SelectedValue = "windows";
                        this.legacyConfiguration = tcpAgent.LegacyConfiguration;
                    }
                    else if (ssh != null)
                        this.ddlAgentType.SelectedValue = "ssh";
                    else if (ps != null)
                        this.ddlAgentType.SelectedValue = "ps";
                    else
                        this.ddlAgentType.SelectedValue = "local";
                }

                this.txtSshTempPath = new SimpleInput {
                    Value = ssh?.AgentTempPath,
                    DefaultText = "/tmp/buildmaster"
                };

                // The option values double as the element ids of the matching fields below, which
                // the client script relies on. AES is preselected when a key is stored, and SSL
                // when SslRequired is true.
                this.ddlEncryptionType = new SelectList(
                    new SelectListItem("None", "enc-none"),
                    new SelectListItem("AES", "enc-aes", tcpAgent?.EncryptionKey != null),
                    new SelectListItem("SSL", "enc-ssl", tcpAgent?.SslRequired == true)
                );
                this.chkRequireSsl = new SimpleCheckBox { Text = "Only connect using SSL", Checked = tcpAgent?.SslRequired ?? false };
                // With no stored key, an empty byte array is formatted, so the box starts with no
                // real key.
                this.txtEncryptionKey = new SimpleInput {
                    Value = AgentEndpoint.FormatEncryptionKey(tcpAgent?.EncryptionKey ?? new byte[0] { }),
                    ServerValidate = v =>
                    {
                        try
                        {
                            // The key is checked only while AES is chosen, so leftover text does
                            // not block saving under another encryption type.
                            if(ddlEncryptionType.SelectedValue == "enc-aes"){
                                AgentEndpoint.ParseEncryptionKey(v);
                            } 
                        }
                        catch (Exception ex)
                        {
                            return new ValidationResults(false, "Could not parse encryption key. The key must be exactly 32 hexidecimal characters. Error was: " + ex.Message);
                        }

                        return new ValidationResults(true);
                    }
                };

                // Loaded once and shared by the SSH and PowerShell credential lists.
                var creds = DB.Credentials_GetCredentials();

                // A credential is included when its legacy type name is UsernamePassword or
                // PrivateKey, or when its resolved instance type is one of those two classes. Each
                // credential is resolved through GetCredentialById. The stored credential is
                // matched by name, not by id.
                this.ddlSshCredentials = new SelectList(
                    from c in creds
                    let cred = Privobex.SDK.GetCredentialById(c.Credential_Id)
                    where c.LegacyResourceCredentialType_Name == "UsernamePassword" || c.LegacyResourceCredentialType_Name == "PrivateKey"
                        || cred.InstanceType == typeof(Privobex.Extensions.Credentials.UsernamePasswordCredentials)
                        || cred.InstanceType == typeof(Privobex.Extensions.Credentials.PrivateKeyCredentials)
                    orderby c.Credential_Name
                    select new SelectListItem(
                        c.Credential_Name,
                        c.Credential_Id.ToString(),
                        ssh?.CredentialName == c.Credential_Name,
                        cred.LegacyResourceCredentialTypeName ?? cred.InstanceType.Name
                    )
                );

                // The PowerShell list takes only credentials whose legacy type name is
                // UsernamePassword, so the instance-type matches that the SSH list accepts do not
                // appear here.
                this.ddlPsCredentials = new SelectList(
                    from c in creds
                    where c.LegacyResourceCredentialType_Name == "UsernamePassword"
                    orderby c.Credential_Name
                    select new SelectListItem(
                        c.Credential_Name,
                        c.Credential_Id.ToString(),
                        ps?.CredentialName == c.Credential_Name,
                        "Username & Password"
                    )
                );
                // Placed first, with an empty value, and selected when no credential name is
                // stored. On save, that empty value is what goes into the credential lookup.
                this.ddlPsCredentials.Items.Insert(0, new SelectListItem("Integrated authentication", "", ps?.CredentialName == null));

                // Required only while the PowerShell type is selected. The Agent getter repeats
                // the check, because the value is also needed there.
                this.txtPsTempPath = new SimpleInput {
                    Value = ps?.TempPath,
                    ServerValidate = v => this.ddlAgentType.SelectedValue == "ps" && string.IsNullOrEmpty(v) ?
                        new ValidationResults(false, "A temp path is required for the PowerShell agent.") :
                        new ValidationResults(true)
                };
                // The placeholder shows the endpoint form using the stored server name, or a
                // literal "{server-name}" marker for a new server.
                this.txtWsManUrl = new SimpleInput {
                    DefaultText = "http://" + (ps?.ServerName ?? "{server-name}") + ":5985/wsman",
                    Value = ps?.WSManUrl
                };

                this.Controls.Add(
                    new SlimFormField("Server type:", 
                        ddlAgentType,
                        new Div(new InfoBlock("See ", new A("http://vendor.example/support/documentation/buildmaster/installation/agent-installation-guide?utm_source=BuildMaster&utm_medium=product&utm_content=servers&utm_campaign=buildmaster5", "Windows Agent installation instructions") { Target = "_blank", Style = "text-decoration: underline;" }) { BlockType = InfoBlockType.Information, Solid = false }) { Class = "windows" },
                        new RenderJQueryDocReadyDelegator(w =>
                        {
                            // Each change first hides every type-specific group and shows the
                            // non-ps fields again, then reveals only the group for the chosen
                            // value. "local" leaves the whole #remote block hidden.
                            w.Write("$('#" + this.ddlAgentType.ID + "').change(function(){");
                            w.Write("$('#remote').hide();");
                            w.Write("$('.windows').hide();");
                            w.Write("$('.ssh').hide();");
                            w.Write("$('.ps').hide();");
                            w.Write("$('.non-ps').show();");
                            w.Write("var value = $(this).val();");
                            w.Write("if(value != 'local') {");
                                w.Write("$('#remote').show();");
                                w.Write("if(value == 'windows') {");
                                    w.Write("$('.windows').show();");
                                    // Re-runs the encryption handler so that, among the encryption
                                    // fields, only the one for the chosen type is visible once the
                                    // Windows group appears.
                                    w.Write("$('#" + ddlEncryptionType.ID + "').change();");
                                    // The placeholder shows 46336, the same default the Agent
                                    // getter uses when the box is empty.
                                    w.Write(string.Format("$('#{0}').attr('placeholder', '{1}');", this.txtPort.ID, PrivobexDefaultPort));
                                w.Write("} else if (value == 'ps') {");
                                    w.Write("$('.ps').show();");
                                    w.Write("$('.non-ps').hide();");
                                w.Write("} else {");
                                    w.Write("$('.ssh').show();");
                                    // Any remote value other than windows or ps falls into this
                                    // SSH branch, whose placeholder is 22, matching the SSH
                                    // fallback on save.
                                    w.Write("$('#" + txtPort.ID + "').attr('placeholder', '22');");
                                w.Write("}");
                            w.Write("}");
                            w.Write("});");
                            // Fires the handler once on page load, so the first view matches the
                            // preselected type.
                            w.Write("$('#" + this.ddlAgentType.ID + "').change();");
                        })
                    ),
                    new SimpleHtml.Div(
                        new SlimFormField("Hostname:", txtHost) { Classes = { "non-ps" } },
                        new SlimFormField("Port:", txtPort) { Classes = { "non-ps" } },
                        new SlimFormField("WSMan endpoint URL:", txtWsManUrl) {
                            Classes = { "ps" }, HelpText = new LiteralHtml("The custom URL used to connect to the WS-MAN service on the remote host, including protocol, hostname, and port, e.g. \"http://host:5985/wsman\".<br/><br/>If left empty, the server name will be used as the host name.")
                        },
                        new SlimFormField("Encryption type:", 
                            ddlEncryptionType,
                            new RenderJQueryDocReadyDelegator(w =>
                            {
                                // Shows the field whose id equals the selected value. For
                                // "enc-none" no element has that id, so all three stay hidden.
                                w.Write("$('#" + ddlEncryptionType.ID + "').change(function(){ $('#enc-none,#enc-aes,#enc-ssl').hide(); var value = $('#" + ddlEncryptionType.ID + "').val(); $('#' + value).show(); }).change();");
                            })
                        ) { Classes = { "windows" } },
                        new SlimFormField("Force SSL:", chkRequireSsl) { ID = "enc-ssl", Classes = { "windows" }, HelpText = (LiteralHtml)"If this option is checked, the server must be configured to use SSL in the agent service's configuration, otherwise there will be a connection error when attempting to connect to the agent. If unchecked, connections may still use SSL if the server is configured for it." },
                        new SlimFormField("AES encryption key:", txtEncryptionKey) { ID = "enc-aes", Classes = { "windows" }, HelpText = (LiteralHtml)"The encryption key must be exactly 32 hexidecimal characters and match the value stored in the agent service's configuration file." },
                        new SlimFormField("Credentials:", new Div(ddlSshCredentials) { Style = "width: 80%; display: inline-block;" }, " ", new A(SelectSecureCredentialsTypePage.BuildUrl(ApplicationId.Global, null, CreateOrEditServerPage.BuildUrl(server?.Server_Id)), "create...")) { Classes = { "ssh" } },
                        new SlimFormField("Temp path:", txtSshTempPath) { Classes = { "ssh" } },
                        new SlimFormField("Credentials:", new Div(ddlPsCredentials) { Style = "width: 80%; display: inline-block;" }, " ", new A(EditCredentialPage.BuildUrl(null, typeof(Privobex.Extensions.Credentials.UsernamePasswordCredentials), null, null, CreateOrEditServerPage.BuildUrl(server?.Server_Id))
                        , "create...")) { Classes = { "ps" } },
                        new SlimFormField("Temp path:", txtPsTempPath) { Classes = { "ps" }, HelpText = (LiteralHtml)"The root path on the remote server where temp files for executions, extensions, and other agent operations will be stored." },
                        new SlimFormField("Instance ID:", txtInstanceId) { Classes = { "windows" }, Visible = !string.IsNullOrEmpty(txtInstanceId.Value) }
                    ) { ID = "remote" }
                );
            }

            /// <summary>
            /// Builds an agent only from the inputs that belong to the selected type; values typed
            /// into the other, hidden groups are ignored.
            /// </summary>
            public BuildMasterAgent Agent
            {
                get
                {
                    if (this.ddlAgentType.SelectedValue == "windows")
                    {
                        // Port falls back to PrivobexDefaultPort when the box is empty or not an
                        // integer. The host falls back to the server name, matching the "Copy from
                        // server name" placeholder. The key is parsed only under AES, and
                        // SslRequired is only kept under SSL, so switching types discards the
                        // values for the other option.
                        return new TcpAgent
                        {
                            HostName = AH.CoalesceString(this.txtHost.Value, this.txtServerName.Value),
                            Port = AH.ParseInt(this.txtPort.Value) ?? PrivobexDefaultPort,
                            EncryptionKey = ddlEncryptionType.SelectedValue == "enc-aes" ? AgentEndpoint.ParseEncryptionKey(txtEncryptionKey.Value) : null,
                            SslRequired = ddlEncryptionType.SelectedValue == "enc-ssl" ? chkRequireSsl.Checked : false,
                            // EncryptionType = ddlEncryptionType.SelectedValue, // the current agent keeps the choice as EncryptionKey and SslRequired (above)
                            LegacyConfiguration = this.legacyConfiguration,
                            InstanceId = AH.NullIf(this.txtInstanceId.Value?.Trim(), string.Empty)
                        };
                    }
                    else if (this.ddlAgentType.SelectedValue == "ssh")
                    {
                        // An empty or unmatched selection gives a null credential, and the agent
                        // then gets null credential name and type.
                        var crd = DB.Credentials_GetCredential(AH.ParseInt(this.ddlSshCredentials.SelectedValue));
                        return new SshAgent {
                            AgentHostName = AH.CoalesceString(this.txtHost.Value, this.txtServerName.Value),
                            Port = AH.ParseInt(this.txtPort.Value) ?? 22,
                            CredentialName = crd?.Credential_Name,
                            CredentialTypeName = crd?.LegacyResourceCredentialType_Name,
                            AgentTempPath = AH.NullIf(this.txtSshTempPath.Value, string.Empty)
                        };
                    }
                    else if (this.ddlAgentType.SelectedValue == "ps")
                    {
                        // For "Integrated authentication" the empty value finds no credential, so
                        // CredentialName stays null.
                        var crd = DB.Credentials_GetCredential(AH.ParseInt(this.ddlPsCredentials.SelectedValue));
                        if (string.IsNullOrEmpty(this.txtPsTempPath.Value)) {
                            // The save handler catches this and shows it in the error box.
                            throw new InvalidOperationException("PowerShell temp path is required.");
                        }
                        // The PowerShell agent takes the server name rather than the Hostname box,
                        // which is hidden for this type. The WSMan URL is stored as typed and may
                        // be empty.
                        return new PowerShellAgent {
                            CredentialName = crd?.Credential_Name,
                            ServerName = this.txtServerName.Value,
                            WSManUrl = this.txtWsManUrl.Value,
                            TempPath = this.txtPsTempPath.Value
                        };
                    }
                    else
                    {
                        // Reached for "local" and for any other value; this agent carries no
                        // settings.
                        return new LocalAgent();
                    }
                }
            }

            /// <summary>
            /// Returns null both for empty configuration and for XML that deserializes to some
            /// other agent type.
            /// </summary>
            private static TcpAgent TryGetTcpAgent(string config)
            {
                if (string.IsNullOrEmpty(config))
                    return null;

                return Persistence.DeserializeFromPersistedObjectXml(config) as TcpAgent;
            }
            /// <summary>
            /// Works the same way for SSH configuration.
            /// </summary>
            private static SshAgent TryGetSshAgent(string config)
            {
                if (string.IsNullOrEmpty(config))
                    return null;

                return Persistence.DeserializeFromPersistedObjectXml(config) as SshAgent;
            }
            /// <summary>
            /// Works the same way for PowerShell configuration.
            /// </summary>
            private static PowerShellAgent TryGetPowerShellAgent(string config) {
                if (string.IsNullOrEmpty(config))
                    return null;

                return Persistence.DeserializeFromPersistedObjectXml(config) as PowerShellAgent;
            }
        }
    }
}
