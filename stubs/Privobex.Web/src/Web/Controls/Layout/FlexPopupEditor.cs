// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>An editor shown in a pop-up: &lt;div class="flex-popup-editor"&gt; of its content.</summary>
    public class FlexPopupEditor : Div
    {
        public FlexPopupEditor(params object[] content)
            : base(content)
        {
            this.Classes.Add("flex-popup-editor");
        }
    }
}
