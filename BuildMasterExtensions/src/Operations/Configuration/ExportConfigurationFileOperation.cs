/*
 * Writes the content of one configuration file instance to a file on the agent without recording a
 * deployment; the operation is hidden from editors and documentation. ExecuteAsync finds the file
 * by name or path, preferring name matches, and takes its version from the current release. It
 * then opens the target file through the agent's file operations service. A
 * ConfigurationFileDeployer writes into that stream instead of deploying. A missing configuration
 * file is logged as an error and the operation returns without throwing.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Configuration
{
    [Undisclosed]
    [ScriptNamespace("ConfigFiles", PreferUnqualified = true)]
    [DisplayName("Export Configuration File")]
    [Description("Exports a configuration file instance or template to disk without recording a deployment or replacing variables.")]
    [Tag("configuration-files")]
    [ScriptAlias("Export-ConfigFile")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ExportConfigurationFileOperation : ExecuteOperation
    {
        [Required]
        [DisplayName("Configuration file name")]
        [ScriptAlias("ConfigFileName")]
        [SuggestableValue(typeof(ConfigurationFileNameSuggestionProvider))]
        public string ConfigurationFileName { get; set; }
        /// <summary>
        /// Required here because, unlike the deploy operation, there is no fallback to the pipeline
        /// stage or the first instance.
        /// </summary>
        [Required]
        [DisplayName("Instance")]
        [ScriptAlias("Instance")]
        [SuggestableValue(typeof(InstanceNameSuggestionProvider))]
        public string InstanceName { get; set; }
        [ScriptAlias("To")]
        [DisplayName("To directory")]
        [PlaceholderText("$WorkingDirectory")]
        [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
        public string TargetDirectory { get; set; }
        [ScriptAlias("OutputFileName")]
        [DisplayName("To file name")]
        [PlaceholderText("do not rename file")]
        public string OutputFileName { get; set; }

        /// <summary>
        /// Same shape as the deploy description, with "Export" as the verb; values are read
        /// unevaluated from the configuration.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var msg = new RichDescription(
                "to ",
                new DirectoryHilite((string)config[nameof(this.TargetDirectory)])
            );

            if (!string.IsNullOrEmpty((string)config[nameof(this.OutputFileName)]))
            {
                msg.AppendContent(" as ", new Hilite((string)config[nameof(this.OutputFileName)]));
            }

            return new ExtendedRichDescription(
                 new RichDescription(
                     "Export ",
                     new Hilite((string)config[nameof(this.ConfigurationFileName)]),
                     " (",
                     new Hilite((string)config[nameof(this.InstanceName)]),
                     ")"
                 ),
                 msg);
        }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new System.NotSupportedException("An instance of IBuildMasterContext is required for this operation");

            // Case-insensitive match on name or stored path; ordering by the two booleans
            // descending puts a file whose name matches ahead of one whose path alone matches, and
            // FirstOrDefault picks that one.
            var configFile = DB.ConfigurationFiles_GetConfigurationFiles(bmContext.ApplicationId, null, null, null)
                .ConfigurationFiles_Extended
                .Where(f => string.Equals(f.ConfigurationFile_Name, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(f.FilePath_Text, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(f => string.Equals(f.ConfigurationFile_Name, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(f => string.Equals(f.FilePath_Text, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();

            if (configFile == null)
            {
                // Logs and returns normally rather than throwing, so nothing is written to disk.
                this.LogError("Could not find " + this.ConfigurationFileName + " configuration file.");
                return;
            }

            // There is no version parameter here: the version always comes from the current
            // release, and stays null when there is no release or it does not list this file.
            var release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
            int? version = release == null ? null : DB.Releases_GetRelease(bmContext.ApplicationId, release.Release_Number).ReleaseConfigurationFiles
                .Where(f => f.ConfigurationFile_Id == configFile.ConfigurationFile_Id)
                .Select(f => (int?)f.Version_Number)
                .FirstOrDefault();

            if (version == null)
                this.LogInformation("Configuration file version number is not specified; using latest version.");

            // The file is written through the agent's file operations service, so TargetDirectory
            // refers to the agent's file system.
            var fileOps = context.Agent.GetService<IFileOperationsExecuter>();
            var targetPath = PathEx.Combine(context.ResolvePath(this.TargetDirectory), AH.CoalesceString(this.OutputFileName, configFile.FilePath_Text));
            this.LogDebug("Writing configuration file to " + targetPath + "...");

            // FileMode.Create creates or truncates the target before anything is written, so the
            // file exists even if the write below reports failure; both stream and writer are
            // disposed only after WriteAsync has been awaited.
            using (var stream = FileOperationsExecuter.OpenFile(fileOps, targetPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
            {
                // The options leave out target directory, file name and deployment record, since
                // output goes only to the writer passed to WriteAsync.
                var deployer = new ConfigurationFileDeployer(
                    new ConfigurationFileDeploymentOptions()
                    {
                        ConfigurationFileId = configFile.ConfigurationFile_Id,
                        InstanceName = this.InstanceName,
                        VersionNumber = version,
                        VariableReplacementCode = configFile.VariableReplacement_Code
                    }
                );

                deployer.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
                // The success message is logged only when WriteAsync returns true; otherwise only
                // the deployer's own forwarded messages explain the outcome.
                if (await deployer.WriteAsync(bmContext, (IVariableEvaluationContext)bmContext, writer))
                {
                    this.LogInformation("Configuration file exported.");
                }
            }
        }
    }
}
