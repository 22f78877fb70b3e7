// Replacement for the maker's SDK library: only the members this product calls.
using System.Collections;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>A function whose value is a list.</summary>
public abstract class VectorVariableFunction : VariableFunction
{
    public sealed override RuntimeValue Evaluate(IVariableFunctionContext context)
    {
        var items = this.EvaluateVector(context);
        if (items == null)
            return new RuntimeValue(Enumerable.Empty<RuntimeValue>());
        return new RuntimeValue(items.Cast<object>().Select(ToValue).ToList());
    }

    protected abstract IEnumerable EvaluateVector(IVariableFunctionContext context);

    private static RuntimeValue ToValue(object item) => item switch
    {
        null => new RuntimeValue(string.Empty),
        RuntimeValue v => v,
        _ => new RuntimeValue(item.ToString())
    };
}
