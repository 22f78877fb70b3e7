/*
 * Deploys one stored version of a configuration file instance to a server through an agent. The
 * configuration file record is loaded lazily and shared by the ApplicationId property and
 * ExecuteAsync, so it is queried at most once per object. ExecuteAsync resolves the server, then
 * the file, then the version, and stops with a logged error at the first one not found. It then
 * opens a child log scope and an agent and builds deployment options. Those options go to a
 * ConfigurationFileDeployer, whose messages are written into that scope.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.ConfigurationFiles;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions
{
    public sealed class DeployConfigFileExecution : GeneralExecution, IApplicationGeneralExecution
    {
        /// <summary>
        /// The lambda reads ConfigFileId only when Value is first used, after the persistent
        /// properties have been set. Querying in the constructor would use the default ID of 0.
        /// </summary>
        private readonly Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile> configFileInfo;

        public DeployConfigFileExecution()
        {
            this.configFileInfo = new Lazy<DB.Outputs.ConfigurationFiles_GetConfigurationFile>(
                () => DB.ConfigurationFiles_GetConfigurationFile(ConfigurationFile_Id: this.ConfigFileId)
            );
        }

        [Persistent]
        public int ConfigFileId { get; set; }
        [Persistent]
        public string InstanceName { get; set; }
        [Persistent]
        public int Version { get; set; }
        [Persistent]
        public string DeployPath { get; set; }
        [Persistent]
        public string FileName { get; set; }
        [Persistent]
        public int ServerId { get; set; }

        /// <summary>
        /// Yields 0 when the query returns no extended row for the file.
        /// </summary>
        int IApplicationGeneralExecution.ApplicationId => this.configFileInfo.Value.ConfigurationFiles_Extended.FirstOrDefault()?.Application_Id ?? 0;

        public override async Task ExecuteAsync(IGeneralExecutionContext context)
        {
            // FirstOrDefault gives null when no server row matches ServerId, which the next check
            // reports.
            var server = (await DB.Servers_GetServerAsync(Server_Id: this.ServerId)).Servers.FirstOrDefault();
            if (server is null)
            {
                context.Log.LogError($"Could not resolve server ID={this.ServerId}.");
                return;
            }

            var configFile = this.configFileInfo.Value.ConfigurationFiles_Extended.FirstOrDefault();
            if (configFile is null)
            {
                context.Log.LogError($"Could not resolve configuration file ID={this.ConfigFileId}.");
                return;
            }
            // The file ID, instance name and version number together select the version, and only
            // the first returned row is used.
            var instances = await DB.ConfigurationFiles_GetConfigurationFileVersionAsync(ConfigurationFile_Id: this.ConfigFileId, Instance_Name: this.InstanceName, Version_Number: this.Version);
            var version = instances.FirstOrDefault();

            if (version is null)
            {
                context.Log.LogError($"Could not resolve configuration file version {this.Version} of {configFile.ConfigurationFile_Name} ({this.InstanceName} instance).");
                return;
            }

            string title = $"Deploy {configFile.ConfigurationFile_Name} to {server.Server_Name}";
            using (var log = context.Log.CreateChildScope(title))
            using (var agent = await Factory.CreateAgentAsync(this.ServerId))
            {
                await agent.GetServiceAsync<IFileOperationsExecuter>();
                var options = new ConfigurationFileDeploymentOptions()
                {
                    AddDeploymentRecord = true,
                    ConfigurationFileId = this.ConfigFileId,
                    InstanceName = this.InstanceName,
                    VersionNumber = this.Version,
                    FileName = this.FileName,
                    TargetDirectory = this.DeployPath,
                    UserName = (await DB.Executions_GetExecutionAsync(context.ExecutionId)).CreatedBy_User_Name,
                    VariableReplacementCode = configFile.VariableReplacement_Code
                };

                var cf = new ConfigurationFileDeployer(options);
                // Forwarding each deployer message to the child scope groups the deployment output
                // under the title built above.
                cf.MessageLogged += (s, e) => log.Log(e);
                // The same object fills both context arguments of DeployAsync, carrying the
                // resolved version and the target server ID.
                var ctx = new ManualConfigurationFileDeploymentContext(version, this.ServerId);
                await cf.DeployAsync(ctx, ctx, agent);
            }
        }
    }
}
