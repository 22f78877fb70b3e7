using System;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Represents a styled HTML table control.
    /// </summary>
    public class StyledTableBase<T> : Table where T : StyledTableBase<T>
    {
        /// <summary>
        /// Initializes a new <see cref="StyledTable"/>.
        /// </summary>
        public StyledTableBase()
        {
            this.CssClass = "styledGridView";
            this.BorderWidth = 1;
            this.Width = Unit.Percentage(100);
            this.GridLines = GridLines.Both;
            this.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            this.CellSpacing = 0;
            // View state is off, so rows built in code are lost on postback and must be rebuilt on
            // each request.
            this.EnableViewState = false;
            // Striping runs at PreRender so rows added at any point before rendering are included.
            this.PreRender += this.StyledTable_PreRender;
        }

        private void StyledTable_PreRender(object sender, EventArgs e)
        {
            for (int i = 0; i < this.Rows.Count; i++)
            {
                // Header and footer rows are left without a striping class.
                if (!(this.Rows[i] is TableHeaderRow) && !(this.Rows[i] is TableFooterRow))
                {
                    // Parity uses the index across all rows, headers and footers included, so one
                    // header row at index 0 makes the first body row (index 1) "even".
                    this.Rows[i].CssClass = this.Rows[i].CssClass + ((i % 2 == 0) ? " odd" : " even");
                }
            }

            // A zero width renders as an explicit "auto" style rather than zero, so the table
            // shrinks to fit its contents.
            if (this.Width == 0)
                this.Style.Add(HtmlTextWriterStyle.Width, "auto");
        }

        /// <summary>
        /// Creates a new header table row, adds it to the table, and returns this instance of StyledTable.
        /// </summary>
        /// <returns></returns>
        public T AddHeaderRow()
        {
            this.Rows.Add(new TableHeaderRow());
            return (T)this;
        }
        /// <summary>
        /// Adds a table cell containing plain text to the last row of the table and returns this instance of StyledTable.
        /// </summary>
        /// <param name="cellText">Cell text.</param>
        /// <returns></returns>
        public T AddHeaderCell(string cellText)
        {
            // The text goes in as an HtmlEncodedLiteral, so markup in cellText is shown as text.
            return this.AddHeaderCell(new Control[] { new HtmlEncodedLiteral(cellText) });
        }
        /// <summary>
        /// Adds a table cell containing the specified controls to the last row of the table and returns this instance of StyledTable.
        /// </summary>
        /// <param name="contents">Controls contained within the cell.</param>
        /// <returns></returns>
        public T AddHeaderCell(params Control[] contents)
        {
            // Cells always go into the last row, so a row must be added first; with no rows this
            // throws.
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            this.Rows[this.Rows.Count - 1].Cells.Add(NewTableCell(true, contents));
            return (T)this;
        }
        /// <summary>
        /// Adds a header row with one text cell for each heading and returns this instance of StyledTable.
        /// </summary>
        public T AddHeadings(params string[] headings)
        {
            this.AddHeaderRow();
            foreach (var heading in headings)
                this.AddHeaderCell(heading);
            return (T)this;
        }
        /// <summary>
        /// When the table has no rows but header rows, adds a row with one cell across every column of
        /// the first row holding the message; returns this instance of StyledTable.
        /// </summary>
        public T AddEmptyMessage(string emptyTableMessage)
        {
            foreach (TableRow row in this.Rows)
            {
                if (!(row is TableHeaderRow))
                    return (T)this;
            }

            this.AddRow().AddCell(emptyTableMessage);
            if (this.Rows.Count > 1)
                this.ColSpanLastCell(this.Rows[0].Cells.Count);
            return (T)this;
        }
        /// <summary>
        /// Creates a new footer table row, adds it to the table, and returns this instance of StyledTable.
        /// </summary>
        /// <returns></returns>
        public T AddFooterRow()
        {
            this.Rows.Add(new TableFooterRow());
            return (T)this;
        }
        /// <summary>
        /// Creates a new table row, adds it to the table, and returns this instance of StyledTable.
        /// </summary>
        /// <returns></returns>
        public T AddRow()
        {
            this.Rows.Add(new TableRow());
            return (T)this;
        }
        /// <summary>
        /// Adds a table cell containing plain text to the last row of the table and returns this instance of StyledTable.
        /// </summary>
        /// <param name="cellText">Cell text.</param>
        /// <returns></returns>
        public T AddCell(string cellText)
        {
            return this.AddCell(new Control[] { new HtmlEncodedLiteral(cellText) });
        }
        /// <summary>
        /// Adds a table cell containing the specified controls to the last row of the table and returns this instance of StyledTable.
        /// </summary>
        /// <param name="contents">Controls contained within the cell.</param>
        /// <returns></returns>
        public T AddCell(params Control[] contents)
        {
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            this.Rows[this.Rows.Count - 1].Cells.Add(NewTableCell(false, contents));
            return (T)this;
        }

        /// <summary>
        /// Appends controls to the last cell of the last row; throws if there is no row or no cell.
        /// </summary>
        public T AddContents(params Control[] contents)
        {
            if(this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");

            var row = this.Rows[this.Rows.Count - 1];
            if(row.Cells.Count == 0)
                throw new InvalidOperationException("No Cells.");

            CUtil.Add(row.Cells[row.Cells.Count - 1], contents);

            return (T)this;
        }

        /// <summary>
        /// Sets the last cell's padding.
        /// </summary>
        /// <returns></returns>
        public T PadLastCell()
        {
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            var row = this.Rows[this.Rows.Count - 1];
            if (row.Cells.Count == 0)
                throw new InvalidOperationException("No Cells.");
            var cell = row.Cells[row.Cells.Count - 1];
            // Padding shorthand: 10px top, right and bottom, 20px on the left.
            cell.Style[HtmlTextWriterStyle.Padding] = "10px 10px 10px 20px";
            return (T)this;
        }
        public T ColSpanLastCell(int columnSpan)
        {
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            var row = this.Rows[this.Rows.Count - 1];
            if (row.Cells.Count == 0)
                throw new InvalidOperationException("No Cells.");
            var cell = row.Cells[row.Cells.Count - 1];
            // A span of zero or less leaves the existing ColumnSpan untouched.
            if (columnSpan > 0)
                cell.ColumnSpan = columnSpan;
            return (T)this;
        }
        /// <summary>
        /// Sets the width of the last cell in the last row of the table.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <returns></returns>
        public T WidthLastCell(Unit width)
        {
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            var row = this.Rows[this.Rows.Count - 1];
            if (row.Cells.Count == 0)
                throw new InvalidOperationException("No Cells.");
            var cell = row.Cells[row.Cells.Count - 1];
            cell.Width = width;
            return (T)this;
        }
        /// <summary>
        /// Applies the edit to the last cell in the last row of the table.
        /// </summary>
        public T EditLastCell(Action<TableCell> edit)
        {
            if (this.Rows.Count == 0)
                throw new InvalidOperationException("No Rows.");
            var row = this.Rows[this.Rows.Count - 1];
            if (row.Cells.Count == 0)
                throw new InvalidOperationException("No Cells.");
            edit(row.Cells[row.Cells.Count - 1]);
            return (T)this;
        }

        /// <summary>
        /// Creates a new table cell instance containing the specified controls and returns it.
        /// </summary>
        /// <param name="contents">Controls contained within the cell.</param>
        /// <returns></returns>
        public static TableCell NewTableCell(params Control[] contents)
        {
            return NewTableCell(false, contents);
        }
        /// <summary>
        /// Creates a new table cell instance containing the specified controls and returns it.
        /// </summary>
        /// <param name="contents">Controls contained within the cell.</param>
        /// <param name="header">If True, the cell is added as a header.</param>
        /// <returns></returns>
        public static TableCell NewTableCell(bool header, params Control[] contents)
        {
            var cell = header ? new TableHeaderCell() : new TableCell();
            CUtil.Add(cell, contents);
            return cell;
        }
        /// <summary>
        /// Null when the table has no rows; unlike the Add methods, it never throws.
        /// </summary>
        public TableRow LastRow
        {
            get
            {
                if (this.Rows.Count > 0)
                    return this.Rows[this.Rows.Count - 1];
                else
                    return null;
            }
        }
        /// <summary>
        /// Null when there is no row or the last row has no cells.
        /// </summary>
        public TableCell LastCell
        {
            get
            {
                var row = this.LastRow;
                if (row != null && row.Cells.Count > 0)
                    return row.Cells[row.Cells.Count - 1];
                else
                    return null;
            }
        }
        /// <summary>
        /// Widths are matched to the last row's cells by position; extra widths or extra cells are
        /// ignored, and with no rows nothing changes.
        /// </summary>
        public void SetCellWidths(params Unit[] widths)
        {
            if (widths == null)
                throw new ArgumentNullException("widths");
            if (this.LastRow == null)
                return;
            // Example: three widths against a two-cell row set only cells 0 and 1.
            for (int i = 0; i < widths.Length && i < this.LastRow.Cells.Count; i++)
                this.LastRow.Cells[i].Width = widths[i];
        }
    }
    public sealed class StyledTable
        : StyledTableBase<StyledTable>
    {
        public StyledTable() { }
    }
}
