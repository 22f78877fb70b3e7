// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>Content made from text.</summary>
    public static class Html
    {
        /// <summary>The text as it is written (no encoding): HTML the caller wrote.</summary>
        public static ISimpleControl Literal(string html) => new LiteralHtml(html);

        private sealed class LiteralHtml(string html) : Control, ISimpleControl
        {
            public void WriteHtml(SlimHtmlTextWriter writer)
            {
                if (this.Visible)
                    writer.Write(html);
            }

            protected override void Render(HtmlTextWriter writer) => writer.Write(html);
        }
    }
}
