// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>A script written in place: &lt;script type="text/javascript"&gt;...&lt;/script&gt;.</summary>
    public class JavascriptBlock : Control, ISimpleControl
    {
        public JavascriptBlock(string script)
        {
            this.Script = script;
        }

        public string Script { get; set; }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Visible)
                writer.Write("<script type=\"text/javascript\">" + this.Script + "</script>");
        }

        protected override void Render(HtmlTextWriter writer) => writer.Write("<script type=\"text/javascript\">" + this.Script + "</script>");
    }
}
