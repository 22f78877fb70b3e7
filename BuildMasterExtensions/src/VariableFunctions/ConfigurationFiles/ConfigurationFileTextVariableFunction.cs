/*
 * Renders the text of one configuration file instance by running the file deployer into an
 * in-memory writer and returning what it wrote. The release defaults to the context's release, and
 * the file is located through the base class. The deployer gets the file id, instance name, chosen
 * version and replacement code. A per-thread counter wraps the whole call so nested calls of this
 * function on one thread fail once they go deeper than thirty.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.ConfigurationFiles;

[ScriptAlias("ConfigurationFileText")]
[Description("text contents of the specified configuration file instance")]
[Tag("configuration-files")]
public sealed class ConfigurationFileTextVariableFunction : ConfigurationFileVariableFunctionBase
{
    [VariableFunctionParameter(0)]
    [Description("The instance name of the configuration file.")]
    [ScriptAlias("instance")]
    public string? InstanceName { get; set; }

    [VariableFunctionParameter(1, Optional = true)]
    [Description("The name of the configuration file.")]
    [ScriptAlias("fileName")]
    public string? ConfigurationFileName { get; set; }

    [VariableFunctionParameter(2, Optional = true)]
    [Description("A specific release number, or defaults to contextual release number.")]
    [ScriptAlias("releaseNum")]
    public string? ReleaseNumber { get; set; }

    /// <summary>
    /// Counts calls on the current thread that have entered EvaluateScalar but not yet left it;
    /// ThreadLocal keeps separate threads from sharing one count.
    /// </summary>
    private static readonly ThreadLocal<int> recursionCount = new();

    protected override object? EvaluateScalar(IVariableFunctionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this function");

        try
        {
            // The increment sits inside try, before the limit check, so the finally block undoes
            // it even when the check throws; the thirty-first nested call is the one that fails.
            recursionCount.Value++;
            if (recursionCount.Value > 30)
                throw new InvalidOperationException("$ConfigurationFileText variable function should not call itself.");
            
            var instanceName = this.InstanceName;
            if (string.IsNullOrEmpty(instanceName))
                return null;

            var fileName = this.ConfigurationFileName;
            // An explicit release number wins; otherwise the context's release is read, and a
            // missing release leaves this null.
            var releaseNumber = this.ReleaseNumber ?? DB.Releases_GetReleaseById(bmContext.ReleaseId)?.Release_Number;

            var configFile = TryFindConfigurationFile(bmContext, fileName, releaseNumber);
            if (configFile is null)
                return null;

            var deployer = new BuildMaster.ConfigurationFiles.ConfigurationFileDeployer(new BuildMaster.ConfigurationFiles.ConfigurationFileDeploymentOptions
            {
                ConfigurationFileId = configFile.ConfigurationFile_Id,
                InstanceName = instanceName,
                VersionNumber = GetConfigurationFileVersionForDeployment(configFile, releaseNumber),
                VariableReplacementCode = configFile.VariableReplacement_Code
            });

            using var writer = new StringWriter();
            // The async write is blocked on, so the text is complete before it is read and before
            // the finally block lowers the counter; a false result returns null rather than
            // whatever was written.
            if (!deployer.WriteAsync(bmContext, (IVariableEvaluationContext)bmContext, writer).GetAwaiter().GetResult())
                return null;

            return writer.ToString();
        }
        finally
        {
            recursionCount.Value--;
        }
    }
}
