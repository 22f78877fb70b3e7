// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.DP
{
    /// <summary>What a data-page editor hands its script: the model and the validators of its properties.</summary>
    public sealed class DpContextInvocation
    {
        public object Data { get; set; }
        public IEnumerable<DpValidatedProperty> Validators { get; set; }
    }
}
