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
