// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A link that opens its URL in a window of its own (an editor beside the page that links to it).</summary>
    public class PopupHyperlink : A
    {
        public PopupHyperlink()
        {
        }

        public PopupHyperlink(string href, object content, params object[] moreContent)
            : base(href, content, moreContent)
        {
        }

        private void SetPopupAttributes()
        {
            this.Attributes["target"] = "_blank";
            this.Attributes["rel"] = "opener";
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            this.SetPopupAttributes();
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetPopupAttributes();
            base.WriteHtml(writer);
        }
    }
}
