// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.Extensibility.Operations;

/// <summary>A plan run inside an operation, with the calling execution's host.</summary>
public interface INestedOtterScript
{
    /// <summary>The compiled plan that runs (with its headers).</summary>
    ScriptProcessorOutput CompiledScript { get; }
    void SetAdditionalVariables(IReadOnlyDictionary<RuntimeVariableName, IRuntimeVariable> variables);
    Task<ExecutionStatus> ExecuteAsync(CancellationToken cancellationToken);
    OperationProgress GetProgress();
}
