// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>A link that opens its URL in a window of its own (an editor beside the page that opened it).</summary>
    public class PopupHyperlink : A
    {
        private bool scrollBars;

        public PopupHyperlink(string url, params object[] content)
            : base(content)
        {
            this.Href = url;
            this.Target = "_blank";
            this.SetOnClick();
        }

        /// <summary>Whether the window shows scroll bars.</summary>
        public bool ScrollBars
        {
            get => this.scrollBars;
            set
            {
                this.scrollBars = value;
                this.SetOnClick();
            }
        }

        private void SetOnClick()
            => this.Attributes["onclick"] = "window.open(this.href,'_blank','resizable=yes,scrollbars=" + (this.scrollBars ? "yes" : "no") + "');return false;";
    }
}
