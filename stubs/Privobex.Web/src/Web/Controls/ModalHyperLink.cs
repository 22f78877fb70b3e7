// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A plain link that opens its URL as a modal page (framed dialog of <see cref="ModalWidth"/> x
    /// <see cref="ModalHeight"/>); when the modal closes, the page refreshes if <see cref="RefreshOnClose"/> says so.
    /// </summary>
    public class ModalHyperLink : A
    {
        public ModalHyperLink()
        {
        }

        public ModalHyperLink(params object[] content)
            : base(content)
        {
        }

        public ModalHyperLink(string href, object content, params object[] moreContent)
            : base(href, content, moreContent)
        {
        }

        public int ModalWidth { get; set; }
        public int ModalHeight { get; set; }
        public bool Resizable { get; set; }
        public bool RefreshOnClose { get; set; }
        /// <summary>The controls to reload when the modal closes.</summary>
        public PartialRenderDirective UpdateOnClose { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.inedojq_frameddialog;
        }

        private void SetModalAttributes()
        {
            var options = ButtonLinks.OpenModalButtonLink.ModalOptions(this.ModalWidth, this.ModalHeight, this.Resizable, this.RefreshOnClose);
            if (this.UpdateOnClose != null)
                options.Add("partialRender:{selector:" + HttpUtility.JavaScriptStringEncode(this.UpdateOnClose.GetSelector(), true) + "}");
            this.Attributes["onclick"] = "$.inedojq_frameddialog(this.href,{" + string.Join(",", options) + "});return false;";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            this.SetModalAttributes();
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetModalAttributes();
            base.WriteHtml(writer);
        }
    }
}
