// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.VariableFunctions;

/// <summary>An argument of a variable function is not valid.</summary>
public class VariableFunctionArgumentException : VariableFunctionException
{
    public VariableFunctionArgumentException(string message)
        : base(message)
    {
    }
    public VariableFunctionArgumentException(string message, string argumentName)
        : base(message)
    {
        this.ArgumentName = argumentName;
    }

    public string ArgumentName { get; }
}
