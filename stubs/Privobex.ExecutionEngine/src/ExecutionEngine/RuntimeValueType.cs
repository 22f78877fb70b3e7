// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine
{
    /// <summary>The three shapes a plan value takes: $scalar, @vector (list) and %map.</summary>
    public enum RuntimeValueType
    {
        Scalar,
        Vector,
        Map
    }
}
