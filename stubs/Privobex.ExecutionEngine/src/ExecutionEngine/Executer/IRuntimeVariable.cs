// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>A variable the executer can read.</summary>
    public interface IRuntimeVariable
    {
        RuntimeVariableName Name { get; }
        RuntimeValue GetValue();
    }
}
