// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex
{
    /// <summary>The older helpers as the 6.x configuration sections reach them (unqualified <c>Util.X</c>).</summary>
    public static class Util
    {
        /// <summary>The first of the values whose text is neither null nor empty, or null.</summary>
        public static string CoalesceStr(params object[] values) => AH.CoalesceStr(values);
    }
}
