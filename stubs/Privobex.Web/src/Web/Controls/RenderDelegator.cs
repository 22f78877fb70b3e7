// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>A control whose output is written by a delegate, in a control tree or as a simple control.</summary>
    public class RenderDelegator : Control, ISimpleControl
    {
        private readonly Action<SlimHtmlTextWriter> render;

        public RenderDelegator(Action<SlimHtmlTextWriter> render)
        {
            this.render = render ?? throw new ArgumentNullException(nameof(render));
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (this.Visible)
                this.render(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteHtml(slim);
        }
    }
}
