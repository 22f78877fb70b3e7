// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.

namespace Privobex.ExecutionEngine
{
    /// <summary>How a set statement assigns its variable.</summary>
    public enum VariableAssignmentMode
    {
        /// <summary>"set $x = v;": assigns $x in the nearest enclosing block that has it, or creates it in this block.</summary>
        Assert,
        /// <summary>"set local $x = v;": creates (or replaces) $x in this block, hiding any outer $x.</summary>
        Override
    }
}
