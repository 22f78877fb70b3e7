// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>Two side-by-side columns: &lt;div class="two-column-container"&gt; with a left and a right column.</summary>
    public class TwoColumnContainer : Div
    {
        public TwoColumnContainer(object leftColumn, object rightColumn)
            : base(new Div(leftColumn) { Class = "column left-column" }, new Div(rightColumn) { Class = "column right-column" })
        {
            this.Classes.Add("two-column-container");
        }
    }
}
