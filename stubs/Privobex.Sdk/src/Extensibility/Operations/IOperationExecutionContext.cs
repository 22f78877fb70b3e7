// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.Extensibility.Operations;

/// <summary>What an operation sees of the execution it runs in; the product implements it.</summary>
public interface IOperationExecutionContext : IVariableFunctionContext
{
    /// <summary>The agent of the server the operation runs on (file operations, processes, remote jobs); null without a server.</summary>
    Agent Agent { get; }
    string ServerName { get; }
    /// <summary>The execution's working directory on the server.</summary>
    string WorkingDirectory { get; }
    bool Simulation { get; }
    ExecutionStatus ExecutionStatus { get; }

    /// <summary>A relative path joined to the working directory; rooted paths are returned as they are.</summary>
    string ResolvePath(string path);
    ValueTask<RuntimeValue> ExpandVariablesAsync(string text);
    RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName);
    RuntimeValue? TryGetFunctionValue(string functionName, params RuntimeValue[] args);
    void SetVariableValue(RuntimeVariableName variableName, RuntimeValue value);
    IEnumerable<IRuntimeVariable> GetRuntimeVariables();
    bool TryGetSecureResource(SecureResourceType type, string name, out SecureResource resource);
    INestedOtterScript CreateNestedOtterScript(string scriptText);
    ValueTask<T> TryGetServiceAsync<T>() where T : class;
}
