// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary><c>if $value</c>: holds when the value is "true" (any case), fails the statement when it is neither true nor false.</summary>
    public sealed class TruePredicate : Predicate
    {
        public TruePredicate(string value)
        {
            this.Value = value ?? string.Empty;
        }

        public string Value { get; }

        public override string ToString() => ScriptWriter.FormatValue(this.Value);
    }
}
