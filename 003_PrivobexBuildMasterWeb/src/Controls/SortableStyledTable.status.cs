using System.Web;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    // The older pages' members: the table built row by row and cell by cell in one chain, and the
    // reorder post read as HttpArgs.
    internal partial class SortableStyledTable
    {
        /// <summary>Adds a heading row, to which AddHeaderCell adds cells.</summary>
        public SortableStyledTable AddHeaderRow()
        {
            this.Rows.Add(new StyledTableHeaderRow());
            return this;
        }

        public SortableStyledTable AddHeaderCell(string text)
        {
            this.Rows[this.Rows.Count - 1].Cells.Add(new StyledTableHeaderCell(text));
            return this;
        }

        /// <summary>Adds a draggable row known by the id, to which AddCell adds cells.</summary>
        public SortableStyledTable AddRow(string rowId)
        {
            this.AddRow(rowId, new object[0]);
            return this;
        }

        /// <summary>Adds a cell holding the content to the last row.</summary>
        public SortableStyledTable AddCell(params object[] content)
        {
            this.Rows[this.Rows.Count - 1].AddCell(content);
            return this;
        }

        public new SortableStyledTable WidthLastCell(Unit width)
        {
            base.WidthLastCell(width);
            return this;
        }

        /// <summary>A reorder post: the moved row's id, the row it swapped with and its new index.</summary>
        public sealed class HttpArgs
        {
            private readonly SortableStyledTableArgs args;

            public HttpArgs(HttpContext context) => this.args = SortableStyledTableArgs.Parse(context);

            public string Id => this.args.Id;
            public string SwappedId => this.args.SwappedId;
            public int Index => this.args.Index;
        }
    }
}
