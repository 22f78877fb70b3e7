/*
 * Adds fluent helpers that build a StyledTable row by row: row methods append a new row, cell
 * methods add to the last row, and the LastCell editors change the most recently added cell. Most
 * helpers return the table so calls chain. A row must be added before any cell, since the cell
 * methods use the last row without a null check.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Provides extension methods for the StyledTable WebControl.
    /// </summary>
    [Privobex.Undisclosed]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.ComponentModel.Browsable(false)]
    public static class StyledTableShims
    {
        /// <summary>
        /// Passes the last cell to the action, which receives null when the table has no rows or
        /// the last row has no cells.
        /// </summary>
        public static StyledTable EditLastCell(this StyledTable table, Action<StyledTableCell> action)
        {
            action(table.LastCell());
            return table;
        }
        public static StyledTable AddRow(this StyledTable table)
        {
            table.Rows.Add(new StyledTableRow());
            return table;
        }
        public static StyledTable AddCell(this StyledTable table, object content)
        {
            table.LastRow().Cells.Add(new StyledTableCell(content));
            return table;
        }
        public static StyledTable AddCell(this StyledTable table, params object[] content)
        {
            table.LastRow().Cells.Add(new StyledTableCell(content));
            return table;
        }
        public static StyledTable AddHeaderCell(this StyledTable table, object content)
        {
            table.LastRow().Cells.Add(new StyledTableHeaderCell(content));
            return table;
        }
        public static StyledTable AddHeaderCell(this StyledTable table, params object[] content)
        {
            table.LastRow().Cells.Add(new StyledTableHeaderCell(content));
            return table;
        }
        public static StyledTable AddHeaderRow(this StyledTable table)
        {
            table.Rows.Add(new StyledTableHeaderRow());
            return table;
        }

        /// <summary>
        /// Returns null for a table without rows.
        /// </summary>
        public static StyledTableRow LastRow(this StyledTable table)
        {
            return table.Rows.LastOrDefault();
        }
        public static StyledTableCell LastCell(this StyledTable table)
        {
            var lastRow = table.LastRow();
            if (lastRow == null)
                return null;

            return lastRow.Cells.LastOrDefault();
        }

        /// <summary>
        /// This and the other LastCell setters need at least one row holding a cell, because they
        /// use LastCell directly.
        /// </summary>
        public static StyledTable ColSpanLastCell(this StyledTable table, int colSpan)
        {
            table.LastCell().ColumnSpan = colSpan;
            return table;
        }
        public static StyledTable WidthLastCell(this StyledTable table, Unit width)
        {
            table.LastCell().Width = width;
            return table;
        }

        public static StyledTable PadLastCell(this StyledTable table)
        {
            var cell = table.LastCell();
            // Appends to any style already on the cell, so repeated calls add the padding
            // declaration again.
            cell.Style += "padding: 10px 10px 10px 20px;";
            return table;
        }

        public static StyledTable AddContents(this StyledTable table, params Control[] contents)
        {
            table.LastCell().Controls.Add(contents);
            return table;
        }

        public static void SetCellWidths(this StyledTable table, params Unit[] widths)
        {
            if (widths == null) throw new ArgumentNullException("widths");
            if (table.LastRow() == null)
                return;

            // Sets only as many widths as both counts allow: three widths on a last row of two
            // cells set the first two and ignore the third.
            for (var i = 0; i < widths.Length && i < table.LastRow().Cells.Count; i++)
                table.LastRow().Cells[i].Width = widths[i];
        }

        /// <summary>
        /// Adds an ordinary row, not a separate footer row type.
        /// </summary>
        public static StyledTable AddFooterRow(this StyledTable table)
        {
            table.AddRow();
            return table;
        }

        public static StyledTable AddHeadings(this StyledTable table, params string[] contents)
        {
            table.AddHeaderRow();
            foreach (var heading in contents)
                table.AddHeaderCell(heading);
            return table;
        }
        public static StyledTable AddEmptyMessage(this StyledTable table, string emptyTableMessage)
        {
            // The span copies the first row's cell count, so after AddHeadings with three headings
            // the message spans three columns; in a table with no earlier rows the new row is
            // first and the span is 1.
            table.AddRow().AddCell(emptyTableMessage).ColSpanLastCell(table.Rows[0].Cells.Count);
            return table;
        }
    }
}
