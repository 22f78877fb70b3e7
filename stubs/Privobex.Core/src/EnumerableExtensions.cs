// Replacement for the maker's core library: only the members this product calls.
namespace Privobex;

public static class EnumerableExtensions
{
    /// <summary>The items as an async sequence (each yielded at once).</summary>
    public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this IEnumerable<T> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        foreach (var item in source)
            yield return item;
        await Task.CompletedTask.ConfigureAwait(false);
    }
    /// <summary>The distinct items, in order.</summary>
    public static SortedSet<T> ToSortedSet<T>(this IEnumerable<T> source) => new(source ?? throw new ArgumentNullException(nameof(source)));
    /// <summary>The items keyed by <paramref name="keySelector"/>, in key order; a repeated key throws.</summary>
    public static SortedList<TKey, TSource> ToSortedList<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        => source.ToSortedList(keySelector, s => s);
    /// <summary>The selected values keyed by <paramref name="keySelector"/>, in key order; a repeated key throws.</summary>
    public static SortedList<TKey, TValue> ToSortedList<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        var list = new SortedList<TKey, TValue>();
        foreach (var item in source)
            list.Add(keySelector(item), valueSelector(item));
        return list;
    }
    /// <summary>The items with distinct keys, in order; of items with the same key the first is kept.</summary>
    public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));
        if (keySelector == null)
            throw new ArgumentNullException(nameof(keySelector));
        return DistinctIterator(source, keySelector, comparer);
    }
    private static IEnumerable<T> DistinctIterator<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer)
    {
        var seen = new HashSet<TKey>(comparer ?? EqualityComparer<TKey>.Default);
        foreach (var item in source)
        {
            if (seen.Add(keySelector(item)))
                yield return item;
        }
    }
}
