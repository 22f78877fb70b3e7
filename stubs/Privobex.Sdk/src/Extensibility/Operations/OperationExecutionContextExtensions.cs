// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.Operations;

/// <summary>Shorter spellings of <see cref="IOperationExecutionContext"/> calls.</summary>
public static class OperationExecutionContextExtensions
{
    /// <summary>Sets a variable named in plan form ("$Name", "@List", "%Map"; a bare name is a scalar).</summary>
    public static void SetVariableValue(this IOperationExecutionContext context, string variableName, RuntimeValue value)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));
        context.SetVariableValue(RuntimeVariableName.Parse(variableName), value);
    }
}
