// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine.Collections
{
    /// <summary>The unit in which a number given for a TimeSpan property is read.</summary>
    public enum TimeSpanUnit
    {
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
