/*
 * Shows the rendered contents of one configuration file version as HTML-encoded text in a modal
 * page. One lazily loaded version row, looked up from the query string ID, instance name and
 * optional version, feeds both the application and environment scope properties and the page body.
 * CreateChildControls writes the whole file through a ConfigurationFileDeployer into an in-memory
 * stream. A render delegate then reads that stream back line by line into a pre block.
 */
using System;
using System.IO;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.IO;
using System.Web;
using System.Linq;
using Privobex.Security;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    /// <summary>
    /// Modal window that shows the contents of a configuration file version.
    /// </summary>
    [Privobex.Web.PageFree.ModalPage]
    [Tag("configuration-files")]
    [Privobex.Web.PageFree.CanonicalUrl("/applications/configuration-files/view")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageConfigurationFiles)]
    internal sealed class ViewConfigurationFilePage : BuildMasterPage, IScopedByApplication, IScopedByEnvironment
    {
        /// <summary>
        /// Loaded lazily so the query runs after the query string properties have been set, and at
        /// most once, however many of the scope properties and CreateChildControls ask for it.
        /// First() throws when no version row matches.
        /// </summary>
        private readonly Lazy<ConfigurationFileVersions_Extended> configVersion;
        public ViewConfigurationFilePage()
        {
            this.configVersion = new Lazy<ConfigurationFileVersions_Extended>(() => DB.ConfigurationFiles_GetConfigurationFileVersion(this.ConfigurationFileId, this.InstanceName, this.Version).First());
        }

        int? IScopedByApplication.ApplicationId => this.configVersion.Value.Application_Id;
        int? IScopedByEnvironment.EnvironmentId => this.configVersion.Value.Environment_Id;

        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int ConfigurationFileId { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument]
        public string InstanceName { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public int? Version { get; set; }

        public static string BuildUrl(int configurationFileId, string instanceName, int? version = null)
        {
            // Version may be null, so the link can leave the version unset.
            return BuildBaseUrl<ViewConfigurationFilePage>(Arg("ConfigurationFileId", configurationFileId), Arg("InstanceName", instanceName), Arg("Version", version));
        }

        protected override void CreateChildControls()
        {
            var configVersion = this.configVersion.Value;
            // For example, path "web.config", version 3 and instance "Prod" give the title
            // "web.config v3 (Prod)".
            this.Title = string.Format("{0} v{1} ({2})", configVersion.FilePath_Text, configVersion.Version_Number, configVersion.Instance_Name);
            // The instance name and version number come from the loaded row, not from the query
            // string, so the deployer gets the number the lookup resolved.
            var deployer = new ConfigurationFileDeployer(new ConfigurationFileDeploymentOptions
            {
                ConfigurationFileId = this.ConfigurationFileId,
                InstanceName = configVersion.Instance_Name,
                VersionNumber = configVersion.Version_Number
            });

            // Only the application group, application, deployable and environment are filled in
            // from the row. Every other context slot is null.
            var context = new SimpleBuildMasterContext(configVersion.ApplicationGroup_Id, configVersion.Application_Id, null, null, configVersion.Deployable_Id, null, configVersion.Environment_Id, null, null, null);

            var stream = new SlimMemoryStream();
            var writer = new StreamWriter(stream, System.Text.Encoding.UTF8);
            deployer.Write(context, writer);
            // Flushing pushes the writer's buffered text into the stream, and resetting the
            // position lets the reader below start at the first byte. Without both steps the page
            // would render missing or empty content.
            writer.Flush();
            stream.Position = 0;

            // The stream is read only when the page renders, and the reader disposes it when it
            // finishes.
            this.MainContent.Add(new RenderDelegator(w =>
            {
                w.Write("<pre>");
                using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    var line = reader.ReadLine();
                    var firstLine = true;
                    while (line != null)
                    {
                        // A newline is written only between lines, so the output has no trailing
                        // newline, and ReadLine has already removed the original line endings.
                        if (!firstLine)
                            w.WriteLine();
                        else
                            firstLine = false;

                        // Each line is HTML-encoded, so markup in the file shows as text inside
                        // the pre block.
                        w.Write(HttpUtility.HtmlEncode(line));
                        line = reader.ReadLine();
                    }
                }
                w.Write("</pre>");
            }));
        }
	}
}
