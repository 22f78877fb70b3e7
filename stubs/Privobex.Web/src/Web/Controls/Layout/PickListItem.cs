// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A choice of a <see cref="PickList"/>: a link with a title and a description.</summary>
    public class PickListItem : A
    {
        public PickListItem(string url, string title, string description = null)
            : base(url, new Div(title) { Class = "title" }, description == null ? null : new Div(description) { Class = "description" })
        {
            this.Classes.Add("pick-list-item");
        }
    }
}
