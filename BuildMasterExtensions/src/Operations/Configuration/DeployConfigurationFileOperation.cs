/*
 * Deploys one stored configuration file instance to a directory on the agent and, unless told not
 * to, records the deployment. ExecuteAsync finds the file among the application's configuration
 * files by name or path. If no instance is given, it takes one from the pipeline stage or else the
 * first instance by name. If no version is given, it uses the one attached to the current release.
 * The resulting options go to a ConfigurationFileDeployer, whose messages are forwarded to this
 * operation's log. GetDescription only builds display text from the raw configuration values.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Configuration
{
    [ScriptNamespace("ConfigFiles", PreferUnqualified = true)]
    [DisplayName("Deploy Configuration File")]
    [Description("Deploys an instance of a configuration file to disk after applying an optional template.")]
    [Tag("configuration-files")]
    [ScriptAlias("Deploy-ConfigFile")]
    [SeeAlso(typeof(ExportConfigurationFileOperation), Comments = "Unlike the Export Configuration File Operation, this will also record a deployment of the configuration file.")]
    public sealed class DeployConfigurationFileOperation : ExecuteOperation
    {
        [Required]
        [DisplayName("Configuration file name")]
        [ScriptAlias("ConfigFileName")]
        [SuggestableValue(typeof(ConfigurationFileNameSuggestionProvider))]
        public string ConfigurationFileName { get; set; }
        /// <summary>
        /// If this still arrives empty, ExecuteAsync resolves PipelineStageName itself (as a
        /// variable, then as a function) and otherwise falls back to the alphabetically first
        /// instance of the file.
        /// </summary>
        [DisplayName("Instance")]
        [ScriptAlias("Instance")]
        [SuggestableValue(typeof(InstanceNameSuggestionProvider))]
        [DefaultValue("$PipelineStageName")]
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
        /// The deployer receives the negation of this as AddDeploymentRecord, so false (the
        /// default) means a deployment record is added.
        /// </summary>
        [ScriptAlias("DoNotRecoderDeployment")]
        [DisplayName("Do Not Record Deployment")]
        [Category("Advanced")]
        public bool DoNotRecordDeployment { get; set; }
        /// <summary>
        /// When null, ExecuteAsync uses the version listed for this file in the current release; if
        /// the release lists none, the deployer gets null, which the log message describes as the
        /// latest version.
        /// </summary>
        [ScriptAlias("VersionNumber")]
        [DisplayName("Version Number")]
        [PlaceholderText("Default")]
        [Category("Advanced")]
        public int? VersionNumber { get; set; }

        /// <summary>
        /// Reads the unevaluated configuration values rather than the properties; the " as
        /// &lt;name&gt;" segment appears only when an output file name is set.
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
                    "Deploy ",
                    new Hilite((string)config[nameof(this.ConfigurationFileName)]),
                    " (",
                    new Hilite((string)config[nameof(this.InstanceName)]),
                    ")"
                ),
                msg);
        }

        public override Task ExecuteAsync(IOperationExecutionContext context)
        {
            // The application and release ids used for every lookup below come from the
            // BuildMaster context, so any other context is rejected outright.
            var bmContext = context as IBuildMasterContext;
            if (bmContext == null)
                throw new System.NotSupportedException("Operation context must be a IBuildMasterContext");

            var configFiles = DB.ConfigurationFiles_GetConfigurationFiles(bmContext.ApplicationId, null, null, null);
            // Accepts a file whose name or stored path equals ConfigurationFileName, ignoring
            // case; sorting on the true-first booleans puts name matches ahead of path-only
            // matches, so if "web.config" is file A's name and file B's path, A is chosen.
            var configFile = configFiles
                .ConfigurationFiles_Extended
                .Select(file => new { file, matchesName = string.Equals(file.ConfigurationFile_Name, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase) })
                .Select(a => new { a, matchesPath = string.Equals(a.file.FilePath_Text, this.ConfigurationFileName, System.StringComparison.OrdinalIgnoreCase) })
                .Where(a => a.a.matchesName || a.matchesPath)
                .OrderByDescending(a => a.a.matchesName)
                .ThenByDescending(a => a.matchesPath)
                .Select(a => a.a.file)
                .FirstOrDefault();

            // A missing file throws, stopping the operation, whereas the export operation only
            // logs an error and returns.
            if (configFile == null)
            {
                throw new ExecutionFailureException("Could not find " + this.ConfigurationFileName + " configuration file.");
            }

            // The name may be null, so the path is shown instead.
            this.LogDebug("Found configuration file \"" + (configFile.ConfigurationFile_Name ?? configFile.FilePath_Text) + "\".");

            if (string.IsNullOrEmpty(this.InstanceName))
            {
                // Both lookups are null-conditional, so the result is null when neither a variable
                // nor a function of that name yields a value.
                this.InstanceName = context.TryGetVariableValue(new RuntimeVariableName("PipelineStageName", RuntimeValueType.Scalar))?.AsString()
                    ?? context.TryGetFunctionValue("PipelineStageName")?.AsString();
                if (string.IsNullOrEmpty(this.InstanceName))
                {
                    // Takes the first instance by name that belongs to the chosen file; if the
                    // file has none, InstanceName stays null and the log message shows empty
                    // quotes.
                    this.InstanceName = configFiles.ConfigurationFileInstances_Extended
                        .OrderBy(i => i.Instance_Name)
                        .FirstOrDefault(i => i.ConfigurationFile_Id == configFile.ConfigurationFile_Id)?.Instance_Name;
                    this.LogInformation(
                           "\"Instance\" parameter is not set and the default value of $PipelineStageName is empty; " +
                           "this means that the execution is not running in a Pipeline. Selecting the first " +
                          $"instance (\"{this.InstanceName}\") to deploy instead");
                }
            }

            int? version = VersionNumber;

            if (version == null)
            {
                // Without a current release the version stays null and no message is logged.
                var release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
                if (release != null)
                {
                    // The full release is reloaded by number to read its configuration file list;
                    // FirstOrDefault over int? gives null when this file is not listed, e.g. a
                    // release pinning versions only for other files.
                    version = DB.Releases_GetRelease(bmContext.ApplicationId, release.Release_Number).ReleaseConfigurationFiles
                        .Where(f => f.ConfigurationFile_Id == configFile.ConfigurationFile_Id)
                        .Select(f => (int?)f.Version_Number)
                        .FirstOrDefault();

                    if (version == null)
                        this.LogInformation("Configuration file version number is not specified; using latest version.");
                }
            }

            // TargetDirectory is resolved through the execution context before being passed on;
            // VariableReplacementCode is copied from the stored file, not from a parameter.
            var deployer = new ConfigurationFileDeployer(
                new ConfigurationFileDeploymentOptions()
                {
                    ConfigurationFileId = configFile.ConfigurationFile_Id,
                    InstanceName = this.InstanceName,
                    VersionNumber = version,
                    TargetDirectory = context.ResolvePath(this.TargetDirectory),
                    FileName = AH.NullIf(this.OutputFileName, string.Empty),
                    VariableReplacementCode = configFile.VariableReplacement_Code,
                    AddDeploymentRecord = !this.DoNotRecordDeployment
                }
            );

            // Subscribed before DeployAsync starts, so messages logged during deployment reach
            // this operation's log.
            deployer.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            // The deployer's task is returned unawaited; the same context object is passed again
            // as the variable evaluation context, so the cast throws if it does not implement that
            // interface.
            return deployer.DeployAsync(bmContext, (IVariableEvaluationContext)bmContext, context.Agent);
        }
    }
}
