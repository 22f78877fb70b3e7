// Replacement for the maker's core library: only the members this product calls.
using System.Collections;

namespace Privobex.ConsoleUtilities;

/// <summary>Read-only view of several dictionaries as one: a key is looked up in each level in order, so earlier levels shadow later ones.</summary>
public sealed class MultilevelReadOnlyDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
{
    private readonly IDictionary<TKey, TValue>[] levels;

    public MultilevelReadOnlyDictionary(params IDictionary<TKey, TValue>[] levels)
    {
        if (levels == null || levels.Any(l => l == null))
            throw new ArgumentNullException(nameof(levels));
        this.levels = levels;
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        foreach (var level in this.levels)
        {
            if (level.TryGetValue(key, out value))
                return true;
        }
        value = default;
        return false;
    }

    public TValue this[TKey key] => this.TryGetValue(key, out var value) ? value : throw new KeyNotFoundException();

    public bool ContainsKey(TKey key) => this.TryGetValue(key, out _);

    public IEnumerable<TKey> Keys => this.Select(p => p.Key);
    public IEnumerable<TValue> Values => this.Select(p => p.Value);
    public int Count => Enumerable.Count(this);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        for (int i = 0; i < this.levels.Length; i++)
        {
            foreach (var pair in this.levels[i])
            {
                // A key that an earlier level has is shadowed by it.
                bool shadowed = false;
                for (int j = 0; j < i && !shadowed; j++)
                    shadowed = this.levels[j].ContainsKey(pair.Key);
                if (!shadowed)
                    yield return pair;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
