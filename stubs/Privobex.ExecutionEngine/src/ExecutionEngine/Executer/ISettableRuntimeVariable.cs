// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>A variable the executer can also assign (set statements, operation outputs).</summary>
    public interface ISettableRuntimeVariable : IRuntimeVariable
    {
        void SetValue(RuntimeValue value);
    }
}
