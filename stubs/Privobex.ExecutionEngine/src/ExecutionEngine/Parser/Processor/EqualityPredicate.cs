// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
namespace Privobex.ExecutionEngine.Parser.Processor
{
    /// <summary><c>a == b</c>: the two values as text are equal (ignoring case).</summary>
    public sealed class EqualityPredicate : Predicate
    {
        public EqualityPredicate(string value1, string value2)
        {
            this.Value1 = value1 ?? string.Empty;
            this.Value2 = value2 ?? string.Empty;
        }

        public string Value1 { get; }
        public string Value2 { get; }

        public override string ToString() => ScriptWriter.FormatValue(this.Value1) + " == " + ScriptWriter.FormatValue(this.Value2);
    }
}
