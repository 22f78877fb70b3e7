// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System.Collections.Generic;
using System.Linq;

namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary><c>a &amp;&amp; b</c>: every condition holds (tested left to right, stopping once the result is known).</summary>
    public sealed class AndPredicate : Predicate
    {
        public AndPredicate(IEnumerable<Predicate> values)
        {
            this.Values = (values ?? Enumerable.Empty<Predicate>()).ToList().AsReadOnly();
            if (this.Values.Count == 0)
                throw new System.ArgumentException("At least one condition is needed.", nameof(values));
        }

        public IReadOnlyList<Predicate> Values { get; }

        public override string ToString() => string.Join(" && ", this.Values.Select(Operand));
    }
}
