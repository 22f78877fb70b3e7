using System;
using System.Linq;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The row-by-row building of a sortable table that the older pages use: a row is added, then
    /// cells go into the last row, and the last cell can be padded or spanned.
    /// </summary>
    internal static class SortableStyledTableRows
    {
        extension(SortableStyledTable table)
        {
            /// <summary>The last cell of the last row; throws when there is none.</summary>
            public StyledTableCell LastCell
                => table.Rows.LastOrDefault()?.Cells.LastOrDefault() ?? throw new InvalidOperationException("No Cells.");

            public SortableStyledTable AddHeaderRow()
            {
                table.Rows.Add(new StyledTableHeaderRow());
                return table;
            }

            public SortableStyledTable AddHeaderCell(string cellText) => table.AddCell(cellText);

            public SortableStyledTable AddRow()
            {
                table.Rows.Add(new StyledTableRow());
                return table;
            }

            /// <summary>Adds a cell holding the content to the last row (a heading cell in a heading row).</summary>
            public SortableStyledTable AddCell(params object[] content)
            {
                var row = table.Rows.LastOrDefault() ?? throw new InvalidOperationException("No Rows.");
                row.AddCell(content);
                return table;
            }

            /// <summary>Pads the last cell: 10px top, right and bottom, 20px on the left.</summary>
            public SortableStyledTable PadLastCell()
            {
                table.LastCell.Style = "padding: 10px 10px 10px 20px";
                return table;
            }
        }
    }
}
