using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser.Processor;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>A plan an operation runs (OSExec, OSCall) inside the execution: same operations, agents and log.</summary>
public sealed class NestedOtterScript(PlanExecutionHost host, ScriptProcessorOutput compiledScript) : INestedOtterScript
{
    private IReadOnlyDictionary<RuntimeVariableName, IRuntimeVariable> variables = new Dictionary<RuntimeVariableName, IRuntimeVariable>();

    public ScriptProcessorOutput CompiledScript { get; } = compiledScript;

    public void SetAdditionalVariables(IReadOnlyDictionary<RuntimeVariableName, IRuntimeVariable> variables) => this.variables = variables;

    public Task<ExecutionStatus> ExecuteAsync(CancellationToken cancellationToken)
    {
        var executer = new ScriptExecuter(this.CompiledScript.Script, host);
        executer.SetAdditionalVariables(this.variables.Values);
        return executer.ExecuteAsync(cancellationToken);
    }

    public OperationProgress GetProgress() => null;
}
