// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>A text area for code (posting its text back) that the ace editor takes over in the browser, highlighting <see cref="Mode"/>.</summary>
    public class SimpleCodeEditor : TextBox, ISimpleControl
    {
        public SimpleCodeEditor()
        {
            this.TextMode = TextBoxMode.MultiLine;
        }

        /// <summary>The language highlighted (an ace mode such as "powershell").</summary>
        public string Mode { get; set; }
        /// <summary>Whether the editor shows a gutter of line numbers.</summary>
        public bool ShowLineNumbers { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.EnsureID();
            this.IncludeClientResourceInPage(PrivobexLibWebCR.ace);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!(" " + this.CssClass + " ").Contains(" code-editor "))
                this.CssClass = ("code-editor " + this.CssClass).Trim();
            if (!string.IsNullOrEmpty(this.Mode))
                writer.AddAttribute("data-mode", this.Mode);
            if (this.ShowLineNumbers)
                writer.AddAttribute("data-line-numbers", "true");
            base.AddAttributesToRender(writer);
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.CloseStartTag();
            using (var html = new HtmlTextWriter(writer))
                this.RenderControl(html);
        }
    }
}
