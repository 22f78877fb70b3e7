// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    /// <summary>The positional arguments of an operation, in order, as plan text.</summary>
    public sealed class ArgumentList : IReadOnlyList<string>
    {
        private readonly string[] items;

        public ArgumentList(IEnumerable<string> items)
        {
            this.items = (items ?? Enumerable.Empty<string>()).Select(i => i ?? string.Empty).ToArray();
        }

        public string this[int index] => this.items[index];
        public int Count => this.items.Length;
        public int Length => this.items.Length;

        public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)this.items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();
    }
}
