// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A row of a <see cref="StyledTable"/>: each item given is a cell, or becomes the content of one.</summary>
    public class StyledTableRow : Element
    {
        public StyledTableRow(params object[] cells)
            : base("tr")
        {
            this.Cells = new ControlCollection<StyledTableCell>(this);
            this.AddCells(cells);
        }

        public ControlCollection<StyledTableCell> Cells { get; }

        /// <summary>Adds one cell holding the content; returns the row.</summary>
        public StyledTableRow AddCell(params object[] content)
        {
            this.Cells.Add(this.CreateCell(content));
            return this;
        }

        protected virtual StyledTableCell CreateCell(object[] content) => new StyledTableCell(content);

        private void AddCells(IEnumerable cells)
        {
            foreach (var item in cells)
            {
                switch (item)
                {
                    case StyledTableCell cell:
                        this.Cells.Add(cell);
                        break;
                    case IEnumerable<StyledTableCell> many:
                        this.AddCells(many);
                        break;
                    default:
                        this.Cells.Add(this.CreateCell(new[] { item }));
                        break;
                }
            }
        }
    }
}
