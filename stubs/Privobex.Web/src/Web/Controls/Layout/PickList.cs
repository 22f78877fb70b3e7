// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A list of choices shown as boxes, each a link (<see cref="PickListItem"/>).</summary>
    public class PickList : Div
    {
        public PickList(params object[] content)
            : base(content)
        {
            this.Classes.Add("pick-list");
        }
    }
}
