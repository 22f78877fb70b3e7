/*
 * Shows a modal form for deploying a configuration file version to a server, and gives a live
 * preview of the rendered file. The constructor sets up lazy loaders that share one database call
 * keyed by the query-string ConfigurationFileId, so that id must be bound before any loader is
 * read. ValidatePrivileges and the ApplicationId property read those loaders, and
 * CreateChildControls builds the form from them. The Deploy button queues a serialized
 * DeployConfigFileExecution and redirects to its progress page, while a startup script hands the
 * control IDs and the preview endpoint to client-side JavaScript. PreviewConfigFile simulates the
 * deployment into memory and returns the content or error messages, plus the server's last
 * deployed path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using static Privobex.PrivobexLib;
using Privobex.IO;
using FileBrowserTextBox = Privobex.BuildMaster.Web.Controls.FileBrowserTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/configuration-files/deploy")]
    internal sealed class DeployConfigurationFilePage : BuildMasterPage, ISecuredByApplication, IPrivilegesValidator
    {
        /// <summary>
        /// All three loaders read the same lazily fetched result, so the database is queried at
        /// most once per request no matter which is touched first.
        /// </summary>
        private Lazy<ConfigurationFiles_Extended> getConfigFile;
        private Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getConfigInstances;
        private Lazy<IEnumerable<ConfigurationFileVersions_Combined>> getConfigVersions;

        public DeployConfigurationFilePage()
        {
            // ConfigurationFileId must already hold its query-string value when any loader first
            // runs, because the id is read inside the lambda and not at construction.
            var getConfigInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, null));
            // First() throws if no configuration file row comes back for the id.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            this.getConfigInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
            this.getConfigVersions = new Lazy<IEnumerable<ConfigurationFileVersions_Combined>>(() => getConfigInfo.Value.ConfigurationFileVersions_Combined);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        /// <summary>
        /// The page is secured by the application of the file itself, which may be null.
        /// </summary>
        int? ISecuredByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId) => BuildBaseUrl<DeployConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId));

        public void ValidatePrivileges()
        {
            // Access is granted if the user can manage at least one instance's application and
            // environment pair; a file with no instances always fails here.
            if (!this.getConfigInstances.Value.Any(i => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFiles_Manage, null, i.Application_Id, i.Environment_Id, null)))
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ConfigFiles_Manage, WebUserContext.UserInfo.Name);
        }

        protected override void CreateChildControls()
        {
            var cfi = this.getConfigFile.Value;
            // Templates and instances with no saved version are dropped. The query is deferred, so
            // it is re-run each time it is enumerated, including inside the Deploy click handler.
            var instances = this.getConfigInstances.Value.Where(i => !i.Template_Indicator && i.LatestVersion_Version_Number != null);
            // Newest versions come first in the dropdown.
            var versions = from v in this.getConfigVersions.Value
                           orderby v.Version_Number descending
                           select v;

            this.Title = "Deploy " + (cfi.ConfigurationFile_Name ?? cfi.FilePath_Text);

            // With nothing deployable, only a warning and a close button are shown; no form or
            // script is emitted.
            if (!instances.Any())
            {
                this.MainContent.Add(
                    new InfoBox(
                        InfoBoxType.Warning,
                        new P("There are no active instances available to deploy for this configuration file.")
                    ),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            var errorMessage = new InfoBox { Visible = false };

            // Only servers the user may manage config files on are listed, and each item's value
            // is the numeric Server_Id as text.
            var ddlServer = new SelectList(DB.Servers_GetServers(null).Where(s => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFiles_Manage, null, null, null, s.Server_Id)).Select(s => new SelectListItem(s.Server_Name, s.Server_Id.ToString()))) { ID = "ddlServer" };
            var ddlInstance = new SelectList { ID = "ddlInstance" };
            // Each instance's name is used as both its label and its value; the click handler
            // matches it back case-insensitively.
            ddlInstance.Items.AddRange(instances.Where(i => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigFiles_Manage, null, i.Application_Id, i.Environment_Id, null)).Select(i => new SelectListItem(i.Instance_Name, i.Instance_Name)));
            var ddlVersion = new SelectList { ID = "ddlVersion" };
            // A version numbered 3 shows as "#3 - " followed by its short creation date, with
            // value "3".
            ddlVersion.Items.AddRange(
                versions.Select(v => new SelectListItem("#" + v.Version_Number + " - " + WUtil.FormatUtcDateTime(v.Version_CreatedOn_Date, DateTimeFormat.Short), v.Version_Number.ToString()))
            );

            // The path browser is tied to the server dropdown by its control ID.
            var txtDeployPath = new FileBrowserTextBox { BindToControlId = ddlServer.ID, Required = true };
            // The file path is only default text; an empty box becomes null through NullIf below.
            var txtFileName = new ValidatingTextBox { DefaultText = cfi.FilePath_Text };

            var ctlPreview = new Pre { ID = "ctlPreview" };

            var btnDeploy = new PostBackButtonLink { InnerText = "Deploy" };
            btnDeploy.Click += (s, e) =>
            {
                // If the server value does not parse as an int, for example when no server is
                // listed, the click does nothing.
                if (this.IsValid && int.TryParse(ddlServer.SelectedValue, out int serverId))
                {
                    var server = DB.Servers_GetServer(serverId).Servers.FirstOrDefault();
                    if (server == null)
                        throw new InvalidOperationException("Invalid server ID");

                    var instance = instances.FirstOrDefault(j => j.Instance_Name.Equals(ddlInstance.SelectedValue, StringComparison.OrdinalIgnoreCase));
                    if (instance == null)
                        throw new InvalidOperationException("Instance not found.");

                    // Privileges are checked again on post because the submitted server and
                    // instance are only looked up by value, not limited to the rendered lists.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ConfigFiles_Manage, null, null, null, server.Server_Id);
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ConfigFiles_Manage, null, instance.Application_Id, instance.Environment_Id, null);

                    var execution = new DeployConfigFileExecution
                    {
                        ConfigFileId = this.ConfigurationFileId,
                        InstanceName = ddlInstance.SelectedValue,
                        Version = int.Parse(ddlVersion.SelectedValue),
                        DeployPath = txtDeployPath.Text,
                        FileName = AH.NullIf(txtFileName.Text, string.Empty),
                        ServerId = serverId
                    };

                    // The execution is stored as persisted XML, and the returned id drives the
                    // progress page the modal closes to.
                    var executionId = DB.Executions_CreateManualExecution("Deploy Configuration File", Persistence.SerializeToPersistedObjectXml(execution), null).Value;
                    this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId, null));
                }
            };

            this.MainContent.Add(
                errorMessage,

                new SlimFormField("Server:", ddlServer),
                new SlimFormField("Version:", ddlVersion),
                new SlimFormField("Instance:", ddlInstance),
                new SlimFormField("Target directory:", txtDeployPath),
                new SlimFormField("Target file name:", txtFileName),
                new SlimFormField("Preview:", ctlPreview),

                new ActionButtonContainer(
                    btnDeploy,
                    new CloseModalButtonLink()
                )
            );

            // The script path comes from the page's full type name, with the module's namespace
            // prefix and the following dot removed and dots turned into slashes. If that namespace
            // were "A.B", type "A.B.C.D" would map to "/resources/mapped/C/D.js".
            this.IncludeClientResource(new JavascriptResource("/resources/mapped/" + typeof(DeployConfigurationFilePage).FullName.Substring(typeof(BuildMasterHttpModule).Namespace.Length + 1).Replace('.', '/') + ".js"));
            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(
                    w =>
                    {
                        // On document ready this emits a call such as
                        // BmDeployConfigurationFilePage_Init({...}); with the object written as
                        // JSON.
                        w.Write("BmDeployConfigurationFilePage_Init(");
                        Util.JavaScript.WriteJson(
                            w,
                            new
                            {
                                configFileId = this.ConfigurationFileId,
                                previewApiUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, int, int, object>(PreviewConfigFile)),
                                ddlServer = '#' + ddlServer.ClientID,
                                ddlInstance = '#' + ddlInstance.ClientID,
                                ddlVersion = '#' + ddlVersion.ClientID,
                                ctlPreview = '#' + ctlPreview.ClientID,
                                txtDeployPath = '#' + txtDeployPath.ClientID,
                                txtFileName = '#' + txtFileName.ClientID
                            }
                        );
                        w.Write(");");
                    }
                )
            );
        }

        /// <summary>
        /// This method validates privileges itself, against the specific version's application and
        /// environment, once the version is loaded.
        /// </summary>
        [AjaxMethod]
        [ForceManualTaskValidation]
        private static async Task<object> PreviewConfigFile(int configFileId, string instanceName, int serverId, int versionNumber)
        {
            // First() throws if the file, instance and version number match no row.
            var version = (await new DB.Context(false).ConfigurationFiles_GetConfigurationFileVersionAsync(configFileId, instanceName, versionNumber)).First();
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ConfigFiles_View, null, version.Application_Id, version.Environment_Id, null);

            var errors = new List<string>();

            var cfgDeployer = new ConfigurationFileDeployer(
                new ConfigurationFileDeploymentOptions
                {
                    ConfigurationFileId = configFileId,
                    InstanceName = instanceName,
                    VersionNumber = versionNumber
                }
            );

            // Only messages at Error level or above are kept for the response; lower-level
            // messages are dropped.
            cfgDeployer.MessageLogged += (s, e) =>
            {
                if (e.Level >= Privobex.Diagnostics.MessageLevel.Error)
                    errors.Add(e.Message);
            };

            // simulate a deployment
            var contents = new StringWriter();

            bool success;
            // Failures are caught and turned into messages, so the client always gets a result
            // object rather than an error.
            try
            {
                // One context object fills both context arguments of WriteAsync.
                var context = new ManualConfigurationFileDeploymentContext(version, serverId);
                success = await cfgDeployer.WriteAsync(context, context, contents);
            }
            catch (Exception ex)
            {
                success = false;
                errors.Add(ex.Message);
            }

            // The directory and file name of the first deployment returned for this application,
            // file and server are offered as defaults.
            var defaultTargetInfo = await new DB.Context(false).ConfigurationFiles_GetConfigurationFileDeploymentsAsync(version.Application_Id, configFileId, null, serverId, 1);
            var deployedTo = defaultTargetInfo.FirstOrDefault()?.DeployedTo_Path;
            // With no earlier deployment, both parts are empty strings rather than null.
            var deployedToDir = string.IsNullOrEmpty(deployedTo) ? string.Empty : PathEx.GetDirectoryName(deployedTo);
            var deployedToFileName = string.IsNullOrEmpty(deployedTo) ? string.Empty : PathEx.GetFileName(deployedTo);

            // On success the response carries the rendered text. On failure it carries the
            // collected messages instead, and both shapes include directory and filename.
            if (success)
            {
                contents.Flush();
                return new { success = true, content = contents.ToString(), directory = deployedToDir, filename = deployedToFileName };
            }
            else
            {
                return new { success = false, messages = errors, directory = deployedToDir, filename = deployedToFileName };
            }

        }
    }
}
