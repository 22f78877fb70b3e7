// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>Buttons of a form or page: &lt;div class="action-button-container"&gt;.</summary>
    public class ActionButtonContainer : Div
    {
        public ActionButtonContainer(params object[] content)
            : base(content)
        {
            this.Classes.Add("action-button-container");
        }
    }
}
