// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.ExecutionEngine
{
    /// <summary>The condition of an if statement. Values are plan text, expanded when it is tested.</summary>
    public abstract class Predicate
    {
        private protected Predicate()
        {
        }

        /// <summary>A condition that holds when the value is "true" (any case).</summary>
        public static TruePredicate True(string value) => new TruePredicate(value);

        /// <summary>The condition as plan text, e.g. <c>$a == b &amp;&amp; !($c != d)</c>.</summary>
        public abstract override string ToString();

        /// <summary>The text of an operand, in parentheses when it is an and/or group.</summary>
        internal static string Operand(Predicate predicate) => predicate is AndPredicate || predicate is OrPredicate ? "(" + predicate + ")" : predicate.ToString();
    }
}
