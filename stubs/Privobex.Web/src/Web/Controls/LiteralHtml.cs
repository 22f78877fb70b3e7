// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>HTML written as given (or, with htmlEncode, as encoded text).</summary>
    public class LiteralHtml : Control, ISimpleControl
    {
        public LiteralHtml()
        {
        }

        public LiteralHtml(string html)
            : this(html, false)
        {
        }

        public LiteralHtml(string html, bool encoded)
        {
            this.Html = encoded ? HttpUtility.HtmlEncode(html) : html;
        }

        public string Html { get; set; }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Visible)
                writer.Write(this.Html);
        }

        protected override void Render(HtmlTextWriter writer) => writer.Write(this.Html);

        public override string ToString() => this.Html;

        /// <summary>Text given where HTML is expected is written encoded.</summary>
        public static implicit operator LiteralHtml(string text) => new LiteralHtml(text, true);
    }
}
