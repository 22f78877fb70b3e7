// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A data table: &lt;table class="styled-table"&gt; with its rows, heading rows first as given.</summary>
    public class StyledTable : Element
    {
        public StyledTable(params object[] rows)
            : base("table")
        {
            this.Rows = new ControlCollection<StyledTableRow>(this);
            this.Classes.Add("styled-table");
            this.AddRows(rows);
        }

        public ControlCollection<StyledTableRow> Rows { get; }

        /// <summary>Adds a row of one cell holding the message, spanning the columns of the first row.</summary>
        public StyledTable AddEmptyMessage(string message)
        {
            var columns = this.Rows.Count > 0 ? this.Rows[0].Cells.Sum(c => Math.Max(c.ColumnSpan, 1)) : 1;
            this.Rows.Add(new StyledTableRow(message));
            return this.ColSpanLastCell(columns);
        }

        /// <summary>Sets the column span of the last cell of the last row.</summary>
        public StyledTable ColSpanLastCell(int columnSpan)
        {
            this.LastCell().ColumnSpan = columnSpan;
            return this;
        }

        /// <summary>Sets the width of the last cell of the last row.</summary>
        public StyledTable WidthLastCell(System.Web.UI.WebControls.Unit width)
        {
            this.LastCell().Width = width;
            return this;
        }

        private StyledTableCell LastCell()
        {
            var row = this.Rows.LastOrDefault() ?? throw new InvalidOperationException("The table has no row.");
            return row.Cells.LastOrDefault() ?? throw new InvalidOperationException("The last row has no cell.");
        }

        private void AddRows(IEnumerable rows)
        {
            foreach (var item in rows)
            {
                switch (item)
                {
                    case null:
                        break;
                    case StyledTableRow row:
                        this.Rows.Add(row);
                        break;
                    case IEnumerable many when !(item is string) && !(item is System.Web.UI.Control):
                        this.AddRows(many);
                        break;
                    default:
                        this.AddContent(item);
                        break;
                }
            }
        }
    }
}
