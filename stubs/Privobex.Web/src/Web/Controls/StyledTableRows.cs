// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A row added to a <see cref="StyledTable"/> from its cells' content.</summary>
    public static class StyledTableRows
    {
        public static void Add(this ControlCollection<StyledTableRow> rows, params object[] cells) => rows.Add(new StyledTableRow(cells));
    }
}
