// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary><c>!(condition)</c>.</summary>
    public sealed class NotPredicate : Predicate
    {
        public NotPredicate(Predicate value)
        {
            this.Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public Predicate Value { get; }

        public override string ToString() => "!(" + this.Value + ")";
    }
}
