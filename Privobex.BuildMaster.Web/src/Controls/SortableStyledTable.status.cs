using System.Web;
using System.Web.UI.WebControls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    // The older pages' members: a draggable row added in a chain (SortableStyledTableRows adds the cells),
    // and the reorder post read as HttpArgs.
    internal partial class SortableStyledTable
    {
        /// <summary>Adds a draggable row known by the id, to which AddCell adds cells.</summary>
        public SortableStyledTable AddRow(string rowId)
        {
            this.AddRow(rowId, new object[0]);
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
