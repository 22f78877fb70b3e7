// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Globalization;
using System.Web.UI.WebControls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A cell of a <see cref="StyledTable"/> (&lt;td&gt;).</summary>
    public class StyledTableCell : Element
    {
        public StyledTableCell(params object[] content)
            : this("td", content)
        {
        }

        protected StyledTableCell(string tagName, object[] content)
            : base(tagName, content)
        {
        }

        public int ColumnSpan
        {
            get => int.TryParse(this.Attributes["colspan"], out int n) ? n : 0;
            set => this.Attributes["colspan"] = value > 1 ? value.ToString(CultureInfo.InvariantCulture) : null;
        }

        public Unit Width
        {
            get => Unit.Parse(this.Attributes["width"] ?? string.Empty, CultureInfo.InvariantCulture);
            set => this.Attributes["width"] = value.IsEmpty ? null : value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
