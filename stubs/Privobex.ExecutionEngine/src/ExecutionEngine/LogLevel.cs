// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine
{
    /// <summary>The level of a log statement (Log-Debug, Log-Information, Log-Warning, Log-Error).</summary>
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
