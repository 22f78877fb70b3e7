// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>How a run (or a part of it) ended; a later value is worse than an earlier one.</summary>
    public enum ExecutionStatus
    {
        Normal,
        Warning,
        Error,
        /// <summary>Something crashed (an unexpected exception) rather than failed.</summary>
        Fault
    }
}
