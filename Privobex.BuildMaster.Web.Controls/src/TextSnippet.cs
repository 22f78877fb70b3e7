/*
 * Filter snippet whose inner content becomes Text and is written into its table cell as-is,
 * without HTML encoding.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    [Browsable(false)]
    [ParseChildren(true, "Text")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class TextSnippet :
        FilterString.FilterStringSnippet
    {
        [PersistenceMode(PersistenceMode.EncodedInnerDefaultProperty)]
        public string Text { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(this.Text);
        }
    }
}
