// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>The main content of a page: &lt;div class="content-container"&gt;.</summary>
    public class ContentContainer : Div
    {
        public ContentContainer(params object[] content)
            : base(content)
        {
            this.Classes.Add("content-container");
        }
    }
}
