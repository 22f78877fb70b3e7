// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>Buttons laid out in a flex row: &lt;div class="flex-action-button-container"&gt;.</summary>
    public class FlexActionButtonContainer : Div
    {
        public FlexActionButtonContainer(params object[] content)
            : base(content)
        {
            this.Classes.Add("flex-action-button-container");
        }
    }
}
