// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>A variable function that can be evaluated without blocking.</summary>
public interface IAsyncVariableFunction
{
    ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context);
}
