using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.BuildMaster.ConfigurationFiles;

/// <summary>
/// The scope of a configuration file version deployed by hand to a server: its application,
/// deployable and environment, with variables resolved in that scope.
/// </summary>
public sealed class ManualConfigurationFileDeploymentContext : SimpleBuildMasterContext, IVariableEvaluationContext
{
    private readonly BuildMasterVariableEvaluationContext variables;

    public ManualConfigurationFileDeploymentContext(ConfigurationFileVersions_Extended version, int serverId)
        : base(version?.ApplicationGroup_Id, version?.Application_Id, version?.Deployable_Id, environmentId: version?.Environment_Id, serverId: serverId)
    {
        this.variables = new BuildMasterVariableEvaluationContext(this);
    }

    public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => this.variables.TryGetVariableValue(variableName);
    public ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => this.variables.TryEvaluateFunctionAsync(functionName, arguments);
}
