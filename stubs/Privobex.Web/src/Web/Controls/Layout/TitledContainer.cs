// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A box with a heading: &lt;div class="titled-container"&gt; with the heading and a content &lt;div&gt;.</summary>
    public class TitledContainer : Div
    {
        public TitledContainer(string title, params object[] content)
            : this(new TitledContainerHeading(title), content)
        {
        }

        public TitledContainer(TitledContainerHeading heading, params object[] content)
            : base(heading, new Div(content) { Class = "titled-container-content" })
        {
            this.Classes.Add("titled-container");
        }
    }
}
