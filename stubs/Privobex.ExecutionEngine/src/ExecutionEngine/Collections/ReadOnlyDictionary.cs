// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Privobex.ExecutionEngine.Collections
{
    /// <summary>A read-only view of a dictionary (it does not copy it).</summary>
    public sealed class ReadOnlyDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        private readonly IDictionary<TKey, TValue> dictionary;

        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary)
        {
            this.dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
        }

        public TValue this[TKey key] => this.dictionary[key];
        public IEnumerable<TKey> Keys => this.dictionary.Keys;
        public IEnumerable<TValue> Values => this.dictionary.Values;
        public int Count => this.dictionary.Count;

        public bool ContainsKey(TKey key) => this.dictionary.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => this.dictionary.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.dictionary.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
