// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableFunctions;

/// <summary>A required argument of a variable function was not given.</summary>
public sealed class VariableFunctionArgumentMissingException : VariableFunctionArgumentException
{
    public VariableFunctionArgumentMissingException(string argumentName)
        : base("Missing required argument: " + argumentName + ".", argumentName)
    {
    }
}
