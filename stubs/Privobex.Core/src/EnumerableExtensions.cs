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
}
