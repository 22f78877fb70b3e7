// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex
{
    /// <summary>Small string helpers.</summary>
    public static class Util
    {
        /// <summary>The first of the values that is neither null nor empty, or null.</summary>
        public static string CoalesceStr(params object[] values)
        {
            foreach (var value in values)
            {
                var s = value?.ToString();
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
            return null;
        }
    }
}
