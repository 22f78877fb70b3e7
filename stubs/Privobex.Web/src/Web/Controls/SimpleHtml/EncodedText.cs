// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>Text content of an element, written HTML-encoded.</summary>
    public sealed class EncodedText : Control, ISimpleControl
    {
        public EncodedText(string text) => this.Text = text;

        public string Text { get; set; }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Visible)
                writer.WriteEncodedText(this.Text);
        }

        protected override void Render(HtmlTextWriter writer) => writer.Write(HttpUtility.HtmlEncode(this.Text ?? string.Empty));
    }
}
