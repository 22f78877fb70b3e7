// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableFunctions;

/// <summary>A variable function could not be evaluated.</summary>
public class VariableFunctionException : Exception
{
    public VariableFunctionException(string message)
        : base(message)
    {
    }
    public VariableFunctionException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
