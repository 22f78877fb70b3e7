// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A link that opens its target in a window of its own.</summary>
    public class PopupHyperlink : A
    {
        public PopupHyperlink()
        {
            this.Attributes["onclick"] = "window.open(this.href,'_blank','width=800,height=600,resizable=yes,scrollbars=yes');return false;";
        }
    }
}
