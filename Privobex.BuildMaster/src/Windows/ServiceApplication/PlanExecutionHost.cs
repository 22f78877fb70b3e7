using System.Collections.Concurrent;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Variables;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// What a plan of one execution runs against: operations and variable functions found by script alias among
/// the loaded extensions, agents of the servers the plan names (or the execution's server), and the
/// execution's log, one scope per described block.
/// </summary>
public sealed class PlanExecutionHost : ExecutionHost, IBuildMasterContext, IDisposable
{
    private readonly ConcurrentDictionary<string, Task<BuildMasterAgent>> agents = new(StringComparer.OrdinalIgnoreCase);
    private readonly Lazy<BuildMasterVariableEvaluationContext> variables;
    private readonly ConcurrentDictionary<string, BuildMasterVariableEvaluationContext> serverVariables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Lazy<int?> applicationGroupId;
    private volatile RunningOperation currentOperation;

    public PlanExecutionHost(Executions_Extended execution, ScopedExecutionLog log)
    {
        this.Execution = execution;
        this.RootLog = log;
        this.variables = new(() => new BuildMasterVariableEvaluationContext(this));
        this.applicationGroupId = new(() => execution.Application_Id == null ? null : DB.Applications_GetApplication(execution.Application_Id)?.ApplicationGroup_Id);
        // Its pipeline's deploy variables (the stage's over the pipeline's), then the variables stored with the execution (Executions_SetVariables): its stage deployment's, then its own.
        this.Variables.AddRange(StageDeployment.GetDeployVariables(execution));
        foreach (var id in new[] { execution.PipelineStageDeploymentExecution_Id, execution.Execution_Id })
        {
            if (id != null)
                this.Variables.AddRange(DB.Variables_GetDeploymentVariables(id).Select(v => new BuildMasterVariable(v)).Select(v => new RuntimeVariable(v.Name, v.Value)));
        }
    }

    public Executions_Extended Execution { get; }
    public ScopedExecutionLog RootLog { get; }
    public int ExecutionId => this.Execution.Execution_Id;
    /// <summary>The run of the execution's plan, once it started.</summary>
    public ScriptExecuter Executer { get; private set; }
    public ExecutionStatus Status => this.Executer?.Status ?? ExecutionStatus.Normal;
    /// <summary>Variables the plan starts with (the execution's own and its stage deployment's).</summary>
    public List<IRuntimeVariable> Variables { get; } = [];
    /// <summary>The server the execution names, used where the plan sets none.</summary>
    public string DefaultServerName { get; set; }

    public Task<ExecutionStatus> RunAsync(ScopedStatementBlock plan, CancellationToken cancellationToken)
    {
        this.Executer = new ScriptExecuter(plan, this);
        this.Executer.SetAdditionalVariables(this.Variables);
        return this.Executer.ExecuteAsync(cancellationToken);
    }

    public int? ApplicationGroupId => this.applicationGroupId.Value;
    public int? ApplicationId => this.Execution.Application_Id;
    public int? PromotionId => this.Execution.Promotion_Id;
    public int? BuildId => this.Execution.Build_Id;
    public int? ReleaseId => this.Execution.Release_Id;
    public RaftItemId PipelineId => null;
    public string PipelineStageName => this.Execution.PipelineStage_Name;
    public int? ProjectId => this.Execution.Application_Id;
    public int? EnvironmentId => this.Execution.Environment_Id;
    public int? ServerId => this.Execution.Server_Id;
    public int? ServerRoleId => null;
    int? IVariableFunctionContext.ExecutionId => this.ExecutionId;
    public CancellationToken CancellationToken => this.Executer?.CancellationToken ?? default;

    /// <summary>The operation running now (for the execution page), or null between operations.</summary>
    public ActiveExecutionStatus GetProgress()
    {
        var current = this.currentOperation;
        if (current == null)
            return new ActiveExecutionStatus();
        var progress = current.Operation.GetProgress();
        return new ActiveExecutionStatus(
            new OperationStatus(current.Name, progress?.Message ?? current.Name, null, null, new StatementProgress(progress?.Percent), current.ServerName),
            null
        );
    }

    /// <summary>Build, release and configuration variables in the execution's scope; on a server (the block's, else the execution's), that server's too.</summary>
    public override RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName, IExecuterContext context)
    {
        var server = context?.GetContextValue("server") ?? this.DefaultServerName;
        return (string.IsNullOrEmpty(server) ? this.variables.Value : this.serverVariables.GetOrAdd(server, n => new BuildMasterVariableEvaluationContext(new SimpleBuildMasterContext(
            this.ApplicationGroupId, this.ApplicationId, executionId: this.ExecutionId, environmentId: this.EnvironmentId, serverId: DB.Servers_GetServerByName(n)?.Server_Id ?? this.ServerId,
            promotionId: this.PromotionId, releaseId: this.ReleaseId, buildId: this.BuildId, pipelineStageName: this.PipelineStageName)))).TryGetVariableValue(variableName);
    }

    public override IExecutableOperation TryGetOperation(QualifiedName operationName)
    {
        var type = ExtensionsManager.TryGetOperation(operationName.Namespace, operationName.Name);
        return type == null ? null : new OperationRunner(this, type);
    }

    public override void Log(IExecuterContext context, LogLevel level, string message) => this.GetLog(context?.CurrentScope).Log(new LogMessageEventArgs(ToMessageLevel(level), message));

    /// <summary>A module the plan calls and does not define: "name" in the execution's application, or "scope::name" (global::name for a global one).</summary>
    public override NamedTemplate TryGetTemplate(QualifiedName templateName)
    {
        var id = RaftItemId.TryParse(RaftItemType.Module, this.Execution.Application_Id, templateName.FullName);
        var module = id == null ? null : RaftItems.GetItem(id);
        return module?.Exists == true && Compiler.CompileText(module.Item.ReadAllText()).Script?.Templates.TryGetValue(templateName.Name, out var template) == true ? template : null;
    }

    public override async ValueTask<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments, IExecuterContext context)
    {
        var type = ExtensionsManager.TryGetVariableFunction(functionName.Name);
        if (type == null)
            return null;

        var function = (VariableFunction)Activator.CreateInstance(type);
        function.Initialize(arguments);
        var operationContext = await OperationExecutionContext.CreateAsync(this, context).ConfigureAwait(false);
        return await function.EvaluateAsync(operationContext).ConfigureAwait(false);
    }

    public override void BeginScope(IExecuterContext context, ActiveNamedScope scope) => scope.Tag = this.GetLog(scope.Parent).CreateChildScope(scope.Name);
    public override void EndScope(IExecuterContext context, ActiveNamedScope scope) => (scope.Tag as ScopedExecutionLog)?.Dispose();

    /// <summary>The agent of the named server (created once per execution), or null when no server is named.</summary>
    public Task<BuildMasterAgent> GetAgentAsync(string serverName)
    {
        serverName ??= this.DefaultServerName;
        if (string.IsNullOrEmpty(serverName))
            return Task.FromResult<BuildMasterAgent>(null);
        return this.agents.GetOrAdd(serverName, n => Task.Run(() => BuildMasterAgent.Create(n)));
    }

    public ScopedExecutionLog GetLog(ActiveNamedScope scope)
    {
        for (var s = scope; s != null; s = s.Parent)
        {
            if (s.Tag is ScopedExecutionLog log)
                return log;
        }
        return this.RootLog;
    }

    public void Dispose()
    {
        foreach (var agent in this.agents.Values)
        {
            if (agent.Status == TaskStatus.RanToCompletion)
                agent.Result?.Dispose();
        }
    }

    private static MessageLevel ToMessageLevel(LogLevel level) => level switch
    {
        LogLevel.Debug => MessageLevel.Debug,
        LogLevel.Warning => MessageLevel.Warning,
        LogLevel.Error => MessageLevel.Error,
        _ => MessageLevel.Information
    };

    private sealed record RunningOperation(string Name, Operation Operation, string ServerName);

    /// <summary>
    /// Runs one operation statement: a new instance of the operation, its properties set from the statement,
    /// its messages written to the block's log; an error it logs fails the statement, a warning warns it.
    /// </summary>
    private sealed class OperationRunner(PlanExecutionHost host, Type operationType) : IExecutableOperation
    {
        public async Task<ExecutionStatus> ExecuteAsync(ActionStatement statement, IExecuterContext context)
        {
            var operation = (Operation)Activator.CreateInstance(operationType);
            if (operation is not ExecuteOperation executable)
                throw new ExecutionFailureException($"{statement.ActionName.FullName} is not an operation this service can run.");

            var status = ExecutionStatus.Normal;
            var log = host.GetLog(context.CurrentScope);
            operation.MessageLogged += (s, e) =>
            {
                log.Log(e);
                if (e.Level >= MessageLevel.Error)
                    status = ExecutionStatus.Error;
                else if (e.Level == MessageLevel.Warning && status < ExecutionStatus.Warning)
                    status = ExecutionStatus.Warning;
            };

            PlanExecuter.ScriptPropertyMapper.SetProperties(operation, statement, context);
            var operationContext = await OperationExecutionContext.CreateAsync(host, context).ConfigureAwait(false);
            host.currentOperation = new RunningOperation(statement.ActionName.FullName, operation, operationContext.ServerName);
            try
            {
                await executable.ExecuteAsync(operationContext).ConfigureAwait(false);
            }
            finally
            {
                host.currentOperation = null;
            }
            PlanExecuter.ScriptPropertyMapper.ReadOutputs(operation, statement.OutArguments, context);
            return status;
        }
    }
}
