// Members of newer .NET that this part's files call and net48 lacks.
namespace Privobex.BuildMaster.Web.Controls;

internal static class Polyfills
{
    public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) ? value : default;
}
