// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>A script run when the document is ready: &lt;script&gt;$(function(){ ... });&lt;/script&gt;, the body written by the delegate.</summary>
    public class RenderJQueryDocReadyDelegator : Control, ISimpleControl, ISimpleClientResourceConsumer
    {
        private readonly Action<TextWriter> writeScript;

        public RenderJQueryDocReadyDelegator(Action<TextWriter> writeScript)
        {
            this.writeScript = writeScript ?? throw new ArgumentNullException(nameof(writeScript));
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (!this.Visible)
                return;
            writer.Write("<script type=\"text/javascript\">$(function(){");
            this.writeScript(writer);
            writer.Write("});</script>");
        }

        IEnumerable<ClientResources.ClientResource> ISimpleClientResourceConsumer.GetClientResources()
        {
            yield return ClientResources.PrivobexLibCR.jquery;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.IncludeClientResourceInPage(ClientResources.PrivobexLibCR.jquery);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteHtml(slim);
        }
    }
}
