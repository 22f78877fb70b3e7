// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>The heading row of a <see cref="StyledTable"/>: items that are not cells become heading cells.</summary>
    public class StyledTableHeaderRow : StyledTableRow
    {
        public StyledTableHeaderRow(params object[] cells)
            : base(cells)
        {
        }

        protected override StyledTableCell CreateCell(object[] content) => new StyledTableHeaderCell(content);
    }
}
