// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>
    /// The heading row of a <see cref="StyledTable"/>: items that are not cells become heading cells. It is written
    /// inside &lt;thead&gt;, where the tables' sorting script (stupidtable) finds the heading cells.
    /// </summary>
    public class StyledTableHeaderRow : StyledTableRow
    {
        public StyledTableHeaderRow(params object[] cells)
            : base(cells)
        {
        }

        protected override StyledTableCell CreateCell(object[] content) => new StyledTableHeaderCell(content);

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.WriteStartTag("thead");
            base.WriteHtml(writer);
            writer.WriteEndTag();
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            writer.RenderBeginTag("thead");
            base.Render(writer);
            writer.RenderEndTag();
        }
    }
}
