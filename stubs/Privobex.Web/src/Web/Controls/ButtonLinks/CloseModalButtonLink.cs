// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>A button that closes the modal page it is on (and, with <see cref="TriggerRefresh"/>, refreshes the page below).</summary>
    public class CloseModalButtonLink : ButtonLink
    {
        public CloseModalButtonLink()
        {
        }

        public CloseModalButtonLink(params object[] content)
        {
            this.InnerText = null;
            this.Add(content);
        }

        public bool TriggerRefresh { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.inedojq_frameddialog;
        }

        private void SetCloseAttributes()
        {
            this.Href = "#";
            this.Attributes["onclick"] = "if(window.parent&&window.parent.$&&window.parent.$.inedojq_frameddialog_close){window.parent.$.inedojq_frameddialog_close({triggerRefresh:" +
                (this.TriggerRefresh ? "true" : "false") + "});}else{window.close();}return false;";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            this.SetCloseAttributes();
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetCloseAttributes();
            base.WriteHtml(writer);
        }
    }
}
