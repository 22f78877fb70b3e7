/*
 * Displays the fully expanded text of one configuration file version for one instance in a modal,
 * as preformatted HTML. A deferred lookup by file id, instance name and optional version supplies
 * the title and the application and environment ids used for security. The deployer writes the
 * file through a variable evaluation context built from that version's application group,
 * application, deployable and environment into an in-memory UTF-8 buffer. The buffer is read back
 * line by line at render time and HTML-encoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles
{
    [ModalPage]
    [CanonicalUrl("/applications/configuration-files/view")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewReleases)]
    internal sealed class ViewConfigurationFilePage : BuildMasterPage, ISecuredByApplication, ISecuredByEnvironment
    {
        private Lazy<Data.Tables.ConfigurationFileVersions_Extended> configVersion;

        public ViewConfigurationFilePage()
        {
            // Deferred so the query-string properties are bound before the query runs; First
            // throws when no matching version row comes back.
            this.configVersion = new Lazy<Data.Tables.ConfigurationFileVersions_Extended>(
                () => DB.ConfigurationFiles_GetConfigurationFileVersion(this.ConfigurationFileId, this.InstanceName, this.Version).First()
            );
        }

        int? ISecuredByApplication.ApplicationId => this.configVersion.Value.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId => this.configVersion.Value.Environment_Id;

        [QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [QueryStringArgument]
        public string InstanceName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Version { get; set; }

        public static string BuildUrl(int configurationFileId, string instanceName, int? version = null)
        {
            return BuildBaseUrl<ViewConfigurationFilePage>(
                Arg("ConfigurationFileId", configurationFileId),
                Arg("InstanceName", instanceName),
                Arg("Version", version)
            );
        }

        protected override void CreateChildControls()
        {
            var configVersion = this.configVersion.Value;
            this.Title = string.Format("{0} v{1} ({2})", configVersion.FilePath_Text, configVersion.Version_Number, configVersion.Instance_Name);

            var deployment = new ConfigurationFileDeployer(
                new ConfigurationFileDeploymentOptions
                {
                    ConfigurationFileId = this.ConfigurationFileId,
                    InstanceName = configVersion.Instance_Name,
                    VersionNumber = configVersion.Version_Number,
                }
            );

            var context = new SimpleBuildMasterContext(
                configVersion.ApplicationGroup_Id,
                configVersion.Application_Id,
                configVersion.Deployable_Id,
                environmentId: configVersion.Environment_Id
            );

            var buffer = new SlimMemoryStream();
            var writer = new StreamWriter(buffer, Encoding.UTF8);

            // The async write is waited on synchronously because control creation here is
            // synchronous.
            deployment.WriteAsync(context, new BuildMasterVariableEvaluationContext(context, null), writer).GetAwaiter().GetResult();
            // Flush pushes text still buffered in the writer into the stream, and rewinding lets
            // the reader start from the first byte; skipping either would show truncated or empty
            // output.
            writer.Flush();
            buffer.Position = 0;

            this.MainContent.Add(
                new RenderDelegator(w =>
                {
                    w.Write("<pre>");
                    // This runs during rendering, after CreateChildControls has returned;
                    // disposing the reader also disposes the buffer.
                    using (var reader = new StreamReader(buffer, Encoding.UTF8))
                    {
                        string line = reader.ReadLine();
                        bool firstLoop = true;
                        // A line break goes before every line but the first, so no trailing break
                        // is added: "a\r\nb\r\n" renders as "a", a newline, then "b".
                        while (line != null)
                        {
                            if (!firstLoop)
                            {
                                w.WriteLine(string.Empty);
                            }
                            else
                            {
                                firstLoop = false;
                            }
                            // Encoding keeps characters such as < and & in the file content from
                            // being read as markup.
                            w.Write(System.Web.HttpUtility.HtmlEncode(line));
                            line = reader.ReadLine();
                        }
                    }
                    w.Write("</pre>");
                })
            );
        }
    }
}
