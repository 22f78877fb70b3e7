using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// This control is for internal use by built-in Web Controls and layouts only.
    /// It is subject to change at any time; do not write your own code against it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class StyledGridView : GridView
    {
        public StyledGridView()
        {
            this.AutoGenerateColumns = false;
            // With view state off, the grid must be rebound on every request, including postbacks.
            this.EnableViewState = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            this.CssClass = "styled-table";
            // Row indexes start at zero, so the first data row gets "even" and the second gets
            // "odd".
            this.RowStyle.CssClass = "even";
            this.AlternatingRowStyle.CssClass = "odd";

            // Guards a grid with no columns, since AutoGenerateColumns is off.
            if (this.Columns.Count > 0)
                this.Columns[0].ItemStyle.CssClass = "first";

            base.OnPreRender(e);
        }
    }
}
