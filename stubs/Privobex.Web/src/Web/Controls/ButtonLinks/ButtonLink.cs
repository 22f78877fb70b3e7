// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>
    /// A link shown as a button (&lt;a class="button"&gt;). When it opens a modal page, <see cref="RefreshOnClose"/> and
    /// <see cref="RedirectToOnClose"/> say what the page does when the modal closes.
    /// </summary>
    public class ButtonLink : A
    {
        public ButtonLink()
        {
        }

        public ButtonLink(string href, params object[] content)
            : base(content)
        {
            this.Href = href;
        }

        public bool RefreshOnClose { get; set; }
        public string RedirectToOnClose { get; set; }

        public string Text
        {
            get => this.InnerText;
            set => this.InnerText = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            if (this.Classes.Count == 0)
                this.Classes.Add("button");
        }

        protected void SetOnCloseAttributes()
        {
            this.Attributes["data-refresh-on-close"] = this.RefreshOnClose ? "true" : null;
            this.Attributes["data-redirect-on-close"] = string.IsNullOrEmpty(this.RedirectToOnClose) ? null : this.RedirectToOnClose;
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            this.SetOnCloseAttributes();
            base.AddAttributesToRender(writer);
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.SetOnCloseAttributes();
            base.WriteHtml(writer);
        }
    }
}
