// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>A function whose value is a single string.</summary>
public abstract class ScalarVariableFunction : VariableFunction
{
    public sealed override RuntimeValue Evaluate(IVariableFunctionContext context)
    {
        var value = this.EvaluateScalar(context);
        return value switch
        {
            null => new RuntimeValue(string.Empty),
            RuntimeValue v => v,
            bool b => new RuntimeValue(b),
            IFormattable f => new RuntimeValue(f.ToString(null, System.Globalization.CultureInfo.InvariantCulture)),
            _ => new RuntimeValue(value.ToString())
        };
    }

    protected abstract object EvaluateScalar(IVariableFunctionContext context);
}
