using System.IO;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Agents;
using Privobex.IO;

namespace Privobex.BuildMaster.ConfigurationFiles;

/// <summary>
/// Renders a stored version of a configuration file instance (its template filled from it, then
/// its variables replaced as the file's replacement code says) and writes it through an agent's
/// file operations, recording the deployment when asked.
/// </summary>
public sealed class ConfigurationFileDeployer : ILogSink
{
    public ConfigurationFileDeployer(ConfigurationFileDeploymentOptions options)
    {
        this.Options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public ConfigurationFileDeploymentOptions Options { get; }

    /// <summary>
    /// Writes the rendered text to <paramref name="writer"/>; false (with an error logged) when the
    /// version does not exist or its variables can't be replaced.
    /// </summary>
    public async Task<bool> WriteAsync(IBuildMasterContext context, IVariableEvaluationContext variableContext, TextWriter writer)
    {
        var text = await this.RenderAsync(variableContext).ConfigureAwait(false);
        if (text == null)
            return false;

        await writer.WriteAsync(text).ConfigureAwait(false);
        return true;
    }

    /// <summary>Renders the file and writes it on the agent; false when nothing was written.</summary>
    public async Task<bool> DeployAsync(IBuildMasterContext context, IVariableEvaluationContext variableContext, Agent agent)
    {
        var version = await this.GetVersionAsync().ConfigureAwait(false);
        if (version == null)
            return false;

        var text = await this.RenderAsync(variableContext, version).ConfigureAwait(false);
        if (text == null)
            return false;

        var fileOps = await agent.GetServiceAsync<IFileOperationsExecuter>().ConfigureAwait(false);
        var directory = AH.CoalesceString(this.Options.TargetDirectory, await fileOps.GetBaseWorkingDirectoryAsync().ConfigureAwait(false));
        var path = fileOps.CombinePath(directory, AH.CoalesceString(this.Options.FileName, version.FilePath_Text));

        this.LogInformation($"Writing {version.Instance_Name} v{version.Version_Number} to {path}...");
        await fileOps.CreateDirectoryAsync(PathEx.GetDirectoryName(path)).ConfigureAwait(false);
        await fileOps.WriteAllTextAsync(path, text).ConfigureAwait(false);

        if (this.Options.AddDeploymentRecord)
        {
            await DB.ConfigurationFiles_DeployConfigurationFileAsync(
                context.ExecutionId,
                version.ConfigurationFile_Id,
                version.Instance_Name,
                version.Version_Number,
                context.ServerId,
                path,
                this.Options.UserName
            ).ConfigureAwait(false);
            this.LogDebug("Deployment recorded.");
        }

        this.LogInformation("Configuration file deployed.");
        return true;
    }

    private async Task<Data.Tables.ConfigurationFileVersions_Extended> GetVersionAsync()
    {
        var version = (await DB.ConfigurationFiles_GetConfigurationFileVersionAsync(this.Options.ConfigurationFileId, this.Options.InstanceName, this.Options.VersionNumber).ConfigureAwait(false)).FirstOrDefault();
        if (version == null)
            this.LogError($"There is no version {this.Options.VersionNumber?.ToString() ?? "(latest)"} of the {this.Options.InstanceName} instance of configuration file ID={this.Options.ConfigurationFileId}.");
        return version;
    }
    private async Task<string> RenderAsync(IVariableEvaluationContext variableContext, Data.Tables.ConfigurationFileVersions_Extended version = null)
    {
        version ??= await this.GetVersionAsync().ConfigureAwait(false);
        if (version == null)
            return null;

        var text = PrivobexLib.UTF8Encoding.GetString(version.File_Bytes ?? []);
        if (version.Template_Instance_Name != null)
        {
            // The template as of this version, filled from the instance as its template type says.
            var template = (await DB.ConfigurationFiles_GetConfigurationFileVersionAsync(version.ConfigurationFile_Id, version.Template_Instance_Name, version.Version_Number).ConfigureAwait(false)).First();
            var templateType = (await DB.ConfigurationFiles_GetConfigurationFileAsync(version.ConfigurationFile_Id).ConfigureAwait(false)).ConfigurationFileInstances_Extended.First(i => i.Instance_Name == version.Template_Instance_Name).TransformType_Code;
            if (templateType == Domains.ConfigurationFileTransformTypeCodes.XSLT)
                text = XslCompiledTransformHelper.Transform(version.File_Bytes, template.File_Bytes);
            else if (templateType == Domains.ConfigurationFileTransformTypeCodes.InverseXSLT)
                text = XslCompiledTransformHelper.Transform(template.File_Bytes, version.File_Bytes);
            else
            {
                var values = new Dictionary<string, string>();
                DUtil.ParseTemplateVariables(values, version, template);
                text = System.Text.Encoding.Default.GetString(DUtil.ReplaceVariables(values, template.File_Bytes));
            }
        }

        var code = this.Options.VariableReplacementCode;
        if (string.IsNullOrEmpty(code) || code == Domains.ConfigurationFileVariableReplacementCodes.None)
            return text;

        try
        {
            return (await ProcessedString.Parse(text).EvaluateValueAsync(variableContext).ConfigureAwait(false)).AsString();
        }
        catch (Exception ex)
        {
            this.LogError("Could not replace variables in the configuration file: " + ex.Message);
            return null;
        }
    }

    void ILogSink.Log(IMessage message)
    {
        this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData, (message as IDetailedMessage)?.Exception));
    }
}
