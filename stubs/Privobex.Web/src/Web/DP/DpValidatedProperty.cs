// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.DP
{
    /// <summary>A property of a data-page model with the client-side validation rules that apply to it.</summary>
    public sealed class DpValidatedProperty
    {
        public string Name { get; set; }
        /// <summary>The rules, as the script reads them (rule name to its argument).</summary>
        public Dictionary<string, object> Validator { get; set; }
    }
}
