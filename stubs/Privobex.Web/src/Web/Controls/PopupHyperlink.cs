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

        /// <summary>Opens the URL in a resizable window with scroll bars rather than a new tab.</summary>
        public bool ScrollBars { get; set; }

        /// <summary>The URL the link opens (its href), as the older pages name it.</summary>
        public string NavigateUrl
        {
            get => this.Href;
            set => this.Href = value;
        }

        /// <summary>The link's text, HTML-encoded when written.</summary>
        public string Text
        {
            get => this.InnerText;
            set => this.InnerText = value;
        }

        /// <summary>A link that is not enabled is written without its URL, so it shows but cannot be followed.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>The image shown before the text ("~/" is the application's root).</summary>
        public string ImageUrl { get; set; }
        public string AlternateText { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            if (!string.IsNullOrEmpty(this.ImageUrl))
                this.Controls.AddAt(0, new Img(this.ResolveUrl(this.ImageUrl), this.AlternateText ?? string.Empty));
        }

        private void SetPopupAttributes()
        {
            if (!this.Enabled)
            {
                this.Attributes.Remove("href");
                return;
            }
            this.Attributes["target"] = "_blank";
            this.Attributes["rel"] = "opener";
            if (this.ScrollBars)
                this.Attributes["onclick"] = "window.open(this.href, '_blank', 'scrollbars=yes,resizable=yes'); return false;";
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
