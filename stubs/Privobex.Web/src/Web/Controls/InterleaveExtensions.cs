// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    public static class InterleaveExtensions
    {
        /// <summary>The items with a new separator (from <paramref name="separator"/>) between each two of them.</summary>
        public static IEnumerable<object> Interleave<T>(this IEnumerable<T> items, Func<object> separator)
        {
            var first = true;
            foreach (var item in items)
            {
                if (!first)
                    yield return separator();
                first = false;
                yield return item;
            }
        }
    }
}
