// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using Privobex.Serialization;

namespace Privobex.ExecutionEngine.Executer
{
    /// <summary>How far a statement has got: a percentage when one is known.</summary>
    [SlimSerializable]
    public sealed class StatementProgress
    {
        public StatementProgress()
        {
        }

        public StatementProgress(int? percent)
        {
            this.Percent = percent;
        }

        [SlimSerializable]
        public int? Percent { get; set; }
    }
}
