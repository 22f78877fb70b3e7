// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>Two side-by-side columns: &lt;div class="two-column-container"&gt; with a left and a right column.</summary>
    public class TwoColumnContainer : Div
    {
        public TwoColumnContainer(object left, object right)
            : base(new Div(left) { Class = "column left-column" }, new Div(right) { Class = "column right-column" })
        {
            this.Classes.Add("two-column-container");
        }
    }
}
