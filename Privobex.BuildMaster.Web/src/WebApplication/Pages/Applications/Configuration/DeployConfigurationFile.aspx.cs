/*
 * Builds a modal page that deploys one stored configuration file, as a chosen instance and
 * version, to a server or to every server in a server group, and serves an AJAX preview of the
 * rendered file. The constructor sets up three lazy views over one shared database query, so the
 * query runs only once a privilege check, the application scope or the form first needs it.
 * CreateChildControls builds the form and wires the Deploy postback, which resolves the target
 * servers, calls the deployment service once per server and shows the combined result. A client
 * script gets the control selectors and a callback URL for PreviewConfigFile, which renders the
 * file without writing it to the server and returns its content or its errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib;
using static Privobex.PrivobexLib.Util;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [CanonicalUrl("/configuration-files/deploy")]
    internal sealed class DeployConfigurationFilePage : BuildMasterPage, IScopedByApplication, IPrivilegesValidator
    {
        /// <summary>
        /// Lazy views onto the result of one query, so the three fields never query the database
        /// separately.
        /// </summary>
        private readonly Lazy<ConfigurationFiles_Extended> getConfigFile;
        private readonly Lazy<IEnumerable<ConfigurationFileInstances_Extended>> getConfigInstances;
        private readonly Lazy<IEnumerable<ConfigurationFileVersions_Combined>> getConfigVersions;

        public DeployConfigurationFilePage()
        {
            // The three lambdas share this local, so whichever Value is read first runs the query
            // for all of them. The query reads ConfigurationFileId when it runs, not here, so the
            // query-string value is already bound by then.
            Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile> getConfigInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(() => DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, null));
            // First throws when no configuration file row matches ConfigurationFileId.
            this.getConfigFile = new Lazy<ConfigurationFiles_Extended>(() => getConfigInfo.Value.ConfigurationFiles_Extended.First());
            this.getConfigInstances = new Lazy<IEnumerable<ConfigurationFileInstances_Extended>>(() => getConfigInfo.Value.ConfigurationFileInstances_Extended);
            this.getConfigVersions = new Lazy<IEnumerable<ConfigurationFileVersions_Combined>>(() => getConfigInfo.Value.ConfigurationFileVersions_Combined);
        }

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }

        /// <summary>
        /// Reading this forces the shared query.
        /// </summary>
        int? IScopedByApplication.ApplicationId => this.getConfigFile.Value.Application_Id;

        public static string BuildUrl(int configurationFileId)
        {
            return BuildBaseUrl<DeployConfigurationFilePage>(Arg(nameof(ConfigurationFileId), configurationFileId));
        }

        public void ValidatePrivileges()
        {
            // Passes if the user may deploy to at least one instance's application and
            // environment. With no instances at all, Any is false and access is denied. Template
            // instances count here, though the form filters them out.
            if (!this.getConfigInstances.Value.Any(i => WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployConfigurationFiles, (int?)null, (int?)i.Application_Id, i.Environment_Id, (int?)null)))
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.DeployConfigurationFiles, WebUserContext.UserInfo.Name);
        }

        protected override void CreateChildControls()
        {
            var config = this.getConfigFile.Value;
            // Deferred query: it runs again on each enumeration, including inside the Deploy click
            // handler. It drops templates and instances with no version yet.
            var instances = this.getConfigInstances.Value.Where(i => !i.Template_Indicator && i.LatestVersion_Version_Number != null);
            var versions = this.getConfigVersions.Value.OrderByDescending(v => v.Version_Number);

            this.Title = "Deploy " + (config.ConfigurationFile_Name ?? config.FilePath_Text);

            // Shows only an error and a close button when nothing can be deployed, so the form
            // below never sees an empty instance set.
            if (!instances.Any())
            {
                this.MainContent.Add(
                    new InfoBox(InfoBoxType.Error, new P("There are no active instances available to deploy for this configuration file.")),
                    new ActionButtonContainer(new CloseModalButtonLink())
                );
                return;
            }

            var ctlInfoBox = new InfoBox { Visible = false };
            var ddlServer = new ActionServerPicker
            {
                ID = "ddlServer",
                ApplicationId = config.Application_Id,
                SecuredTaskRequired = (int)BuildMasterSecuredTask.DeployConfigurationFiles
            };
            var ddlInstance = new SelectList { ID = "ddlInstance" };
            // Lists only instances the user may deploy to, so this list can be shorter than
            // instances.
            ddlInstance.Items.AddRange(
                from i in instances
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.DeployConfigurationFiles, (int?)null, (int?)i.Application_Id, i.Environment_Id, (int?)null)
                select new SelectListItem(i.Instance_Name, i.Instance_Name)
            );
            var ddlVersion = new SelectList { ID = "ddlVersion" };
            // Newest first. Version 3 shows as "#3 - " plus its formatted creation time, with the
            // value "3" that the click handler parses back.
            ddlVersion.Items.AddRange(
                from v in versions
                select new SelectListItem("#" + v.Version_Number + " - " + WUtil.FormatUtcDateTime(v.Version_CreatedOn_Date), v.Version_Number.ToString())
            );
            // The file browser is bound to the server picker, so browsing follows the selected
            // server.
            var txtDeployPath = new FileBrowserTextBox { BindToControlId = ddlServer.ID, Required = true };
            var txtFileName = new ValidatingTextBox { DefaultText = config.FilePath_Text };
            var ctlPreview = new Pre { ID = "ctlPreview" };
            var btnCancel = new CloseModalButtonLink();
            var btnDeploy = new PostBackButtonLink { InnerText = "Deploy" };
            btnDeploy.Click += (s, e) =>
            {
                // An invalid form or no selected server ends the postback silently, with no
                // message shown.
                if (!this.IsValid || ddlServer.ServerId == null)
                    return;

                var server = DB.Servers_GetServer(ddlServer.ServerId).Servers.FirstOrDefault();
                if (server == null)
                    throw new InvalidOperationException("Invalid server ID");

                // The posted instance name is matched case-insensitively and privileges are
                // checked again here, because the posted value is not limited to the listed items.
                var instance = instances.FirstOrDefault(i => i.Instance_Name.Equals(ddlInstance.SelectedValue, StringComparison.OrdinalIgnoreCase));
                if (instance == null)
                    throw new InvalidOperationException("Instance not found.");
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.DeployConfigurationFiles, (int?)null, (int?)instance.Application_Id, instance.Environment_Id, (int?)null);

                IEnumerable<int> serverIds;
                // A group expands to its member servers. Otherwise the selection is the one target
                // server.
                if (server.ServerType_Code == ServerTypeCodes.Group)
                {
                    serverIds = from g in DB.Servers_GetServersInGroup(server.Server_Id, YN.No)
                                select g.Server_Id;
                }
                else
                {
                    serverIds = new[] { server.Server_Id };
                }

                var messages = new List<LogMessageEventArgs>();
                foreach (var serverId in serverIds)
                {
                    // One deployment call per server. int.Parse throws if the version list is
                    // empty or unselected.
                    var result = ServiceUtil.DeployConfigurationFile(
                        this.ConfigurationFileId,
                        ddlInstance.SelectedValue,
                        int.Parse(ddlVersion.SelectedValue),
                        txtDeployPath.Text,
                        AH.NullIf(txtFileName.Text, string.Empty),
                        serverId
                    );
                    // Messages from every server are pooled, so the result below covers the whole
                    // batch.
                    messages.AddRange(result);
                }

                // Only Error and higher levels are shown. Warnings and informational messages are
                // dropped.
                var errors = from r in messages
                             where r.Level >= MessageLevel.Error
                             select r;
                // One error on any server marks the whole deployment as failed, even if other
                // servers succeeded.
                if (errors.Any())
                {
                    ctlInfoBox.BoxType = InfoBoxType.Error;
                    ctlInfoBox.Controls.Add(
                        new P("Error deploying configuration file:") { IsIdRequired = false },
                        new Ul(from r in errors select new Li(r.Message)) { IsIdRequired = false }
                    );
                }
                else
                {
                    ctlInfoBox.BoxType = InfoBoxType.Success;
                    ctlInfoBox.Controls.Add(new P("Configuration file deployed!") { IsIdRequired = false });
                    // On success, redeploying from the same dialog is blocked by hiding Deploy,
                    // and Cancel becomes a Close button.
                    btnDeploy.Visible = false;
                    btnCancel.InnerText = "Close";
                }

                ctlInfoBox.Visible = true;
            };

            this.MainContent.Add(
                ctlInfoBox,
                new SlimFormField("Server:", ddlServer),
                new SlimFormField("Version:", ddlVersion),
                new SlimFormField("Instance:", ddlInstance),
                new SlimFormField("Target directory:", txtDeployPath),
                new SlimFormField("Target file name:", txtFileName),
                new SlimFormField("Preview:", ctlPreview),
                new ActionButtonContainer(btnDeploy, btnCancel)
            );

            // The script must define BmDeployConfigurationFilePage_Init. It is called on document
            // ready with the JSON object below.
            this.IncludeClientResource(new JavascriptResource("/resources/mapped/pages/applications/configuration/DeployConfigurationFilePage.js"));
            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.Write("BmDeployConfigurationFilePage_Init(");
                    JavaScript.WriteJson(
                        w,
                        new
                        {
                            configFileId = this.ConfigurationFileId,
                            previewUrl = DynamicHttpHandling.GetJavascriptDataUrl(new Func<int, string, int, int, object>(PreviewConfigFile)),
                            ddlServer = '#' + ddlServer.ClientID,
                            ddlInstance = '#' + ddlInstance.ClientID,
                            ddlVersion = '#' + ddlVersion.ClientID,
                            ctlPreview = '#' + ctlPreview.ClientID,
                            txtDeployPath = '#' + txtDeployPath.ClientID,
                            txtFileName = '#' + txtFileName.ClientID
                        }
                    );
                    w.Write(");");
                })
            );
        }

        /// <summary>
        /// Static, so it uses no page state and reloads the version itself. It checks
        /// ManuallyDeployConfigurationFiles, a different task from the DeployConfigurationFiles
        /// task that the page requires.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        private static object PreviewConfigFile(int configFileId, string instanceName, int serverId, int versionNumber)
        {
            // First throws, outside the try below, when no version matches the file, instance and
            // number.
            var version = DB.ConfigurationFiles_GetConfigurationFileVersion(configFileId, instanceName, versionNumber).First();

            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManuallyDeployConfigurationFiles, null, version.Application_Id, version.Environment_Id, null))
                throw new SecurityException();

            var errors = new List<string>();
            var writeDeploy = new ConfigurationFileDeployer(
                new ConfigurationFileDeploymentOptions
                {
                    ConfigurationFileId = configFileId,
                    InstanceName = instanceName,
                    VersionNumber = versionNumber
                }
            );
            // Only error-level messages are collected, to be returned to the client on failure.
            writeDeploy.MessageLogged += (s, e) =>
            {
                if (e.Level >= MessageLevel.Error)
                    errors.Add(e.Message);
            };

            var output = new StringWriter();

            bool success;
            try
            {
                // Renders into the in-memory writer instead of onto the server.
                var context = new ManualConfigurationFileDeploymentContext(version, serverId);
                success = writeDeploy.Write(context, output);
            }
            catch (Exception ex)
            {
                success = false;
                errors.Add(ex.Message);
            }

            // Takes the path from the first deployment record returned for this file and server.
            // The result is null when there is none.
            var deployedFile = DB.ConfigurationFiles_GetConfigurationFileDeployments(version.Application_Id, configFileId, null, null, serverId, 1).FirstOrDefault()?.DeployedTo_Path;
            // Splits the earlier deployment path so the client can fill the directory and
            // file-name fields. Both are empty strings when nothing was deployed there before.
            var directoryName = string.IsNullOrEmpty(deployedFile) ? string.Empty : PathEx.GetDirectoryName(deployedFile);
            var fileName = string.IsNullOrEmpty(deployedFile) ? string.Empty : PathEx.GetFileName(deployedFile);

            // Both result shapes carry the path fields. Success adds the rendered text, and
            // failure adds the collected error messages.
            if (success)
            {
                output.Flush();
                return new
                {
                    success = true,
                    content = output.ToString(),
                    serverPath = directoryName,
                    deploymentFileName = fileName
                };
            }
            else
            {
                return new
                {
                    success = false,
                    messages = errors,
                    serverPath = directoryName,
                    deploymentFileName = fileName
                };
            }
        }
    }
}
