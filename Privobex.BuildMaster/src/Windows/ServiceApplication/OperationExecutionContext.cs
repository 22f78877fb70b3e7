using Privobex.Agents;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Rafts;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// What an operation (or variable function) of a running plan sees: the execution, the agent of the server its
/// block names, its working directory there (the block's directory, under the execution's own folder on the
/// agent), and the plan's variables.
/// </summary>
public sealed class OperationExecutionContext : IOperationExecutionContext, IBuildMasterContext, IVariableEvaluationContext, IBuildMasterExecutionContext
{
    private readonly PlanExecutionHost host;
    private readonly IExecuterContext context;
    private readonly IFileOperationsExecuter fileOps;
    private readonly BuildMasterAgent agent;

    private OperationExecutionContext(PlanExecutionHost host, IExecuterContext context, BuildMasterAgent agent, IFileOperationsExecuter fileOps, string workingDirectory)
    {
        this.host = host;
        this.context = context;
        this.agent = agent;
        this.fileOps = fileOps;
        this.WorkingDirectory = workingDirectory;
    }

    public static async Task<OperationExecutionContext> CreateAsync(PlanExecutionHost host, IExecuterContext context)
    {
        var agent = await host.GetAgentAsync(context.GetContextValue("server")).ConfigureAwait(false);
        IFileOperationsExecuter fileOps = null;
        string workingDirectory = null;
        if (agent != null)
        {
            fileOps = await agent.TryGetServiceAsync<IFileOperationsExecuter>().ConfigureAwait(false);
            if (fileOps != null)
            {
                var executionDirectory = fileOps.CombinePath(await fileOps.GetBaseWorkingDirectoryAsync().ConfigureAwait(false), "_E" + host.ExecutionId);
                var directory = context.GetContextValue("directory");
                workingDirectory = string.IsNullOrEmpty(directory) ? executionDirectory : fileOps.CombinePath(executionDirectory, directory);
            }
        }
        return new OperationExecutionContext(host, context, agent, fileOps, workingDirectory);
    }

    public Agent Agent => this.agent;
    public string ServerName => this.agent?.ServerInfo?.Servers.FirstOrDefault()?.Server_Name;
    public int? ServerId => this.agent?.ServerInfo?.Servers.FirstOrDefault()?.Server_Id;
    public string WorkingDirectory { get; }
    public bool Simulation => this.host.Execution.Simulation_Indicator == Privobex.Data.YNIndicator.Yes;
    public ExecutionStatus ExecutionStatus => this.host.Status;
    public int? ProjectId => this.host.ProjectId;
    public int? EnvironmentId => this.host.EnvironmentId;
    public int? ServerRoleId => null;
    public int? ApplicationGroupId => this.host.ApplicationGroupId;
    public int? ApplicationId => this.host.ApplicationId;
    public int? PromotionId => this.host.PromotionId;
    public int? BuildId => this.host.BuildId;
    public int? ReleaseId => this.host.ReleaseId;
    public RaftItemId PipelineId => this.host.PipelineId;
    public string PipelineStageName => this.host.PipelineStageName;
    public int? ExecutionId => this.host.ExecutionId;
    public CancellationToken CancellationToken => this.context.CancellationToken;
    public ActiveNamedScope? CurrentLogScope { get; set; }

    public INestedExecution CreateNestedExecution(ScopedStatementBlock plan) => new NestedExecution(this.host, plan, this.CancellationToken);

    public string ResolvePath(string path)
    {
        if (this.fileOps == null)
            return path;
        if (string.IsNullOrEmpty(path))
            return this.WorkingDirectory;
        return this.fileOps.CombinePath(this.WorkingDirectory, path);
    }

    public ValueTask<RuntimeValue> ExpandVariablesAsync(string text) => ProcessedString.Parse(text).EvaluateValueAsync(this.context);
    public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => this.context.TryGetVariableValue(variableName);
    public ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => this.context.TryEvaluateFunctionAsync(functionName, arguments);
    public RuntimeValue? TryGetFunctionValue(string functionName, params RuntimeValue[] args)
        => this.context.TryEvaluateFunctionAsync(new RuntimeVariableName(functionName, RuntimeValueType.Scalar), args).AsTask().GetAwaiter().GetResult();
    public void SetVariableValue(RuntimeVariableName variableName, RuntimeValue value) => this.context.SetVariableValue(variableName, value);
    public IEnumerable<IRuntimeVariable> GetRuntimeVariables() => this.context.GetVariables();

    public bool TryGetSecureResource(SecureResourceType type, string name, out SecureResource resource)
    {
        resource = SecureResource.TryCreate(type, name, new ResourceResolutionContext(this.ProjectId));
        return resource != null;
    }

    public INestedOtterScript CreateNestedOtterScript(string scriptText)
    {
        var output = Compiler.CompileText(scriptText);
        if (output.Script == null)
            throw new ExecutionFailureException("The script has errors: " + string.Join("; ", output.Errors.Select(e => e.ToString())));
        return new NestedOtterScript(this.host, output);
    }

    public async ValueTask<T> TryGetServiceAsync<T>() where T : class => this.Agent == null ? null : await this.Agent.TryGetServiceAsync<T>().ConfigureAwait(false);
}
