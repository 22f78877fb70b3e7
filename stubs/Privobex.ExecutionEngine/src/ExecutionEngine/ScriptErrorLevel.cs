// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine
{
    /// <summary>The level of a compiler message (values as the product's wrapper expects: Warning = 0, Error = 1).</summary>
    public enum ScriptErrorLevel
    {
        Warning,
        Error
    }
}
