// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A heading cell of a <see cref="StyledTable"/> (&lt;th&gt;).</summary>
    public class StyledTableHeaderCell : StyledTableCell
    {
        public StyledTableHeaderCell(params object[] content)
            : base("th", content)
        {
        }
    }
}
