// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>An empty div that ends the floating content before it (clear: both).</summary>
    public sealed class ClearingElement : Div
    {
        public ClearingElement()
        {
            this.Style = "clear:both;";
        }
    }
}
