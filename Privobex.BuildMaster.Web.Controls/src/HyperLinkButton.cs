using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// The link of the older pages, drawn as a link, a button or a link that opens its page in a modal window.
    /// </summary>
    public class HyperLinkButton : HyperLink
    {
        public enum HyperLinkTypes
        {
            Standard,
            Styled,
            Button,
            Secondary,
            ActionLink,
            FakeLink,
            StandAlone,
            Popup,
            ModalWindow
        }

        public HyperLinkTypes HyperLinkType { get; set; }
        /// <summary>The size of the window a pop-up or modal link opens.</summary>
        public int WindowWidth { get; set; } = 645;
        public int WindowHeight { get; set; } = 480;
        /// <summary>Whether the window a pop-up or modal link opens has scroll bars.</summary>
        public bool PopupWindowScrollBars { get; set; } = true;
        /// <summary>Whether the window a pop-up or modal link opens takes the screen's width instead of <see cref="WindowWidth"/>.</summary>
        public bool AutoSizePopupToScreenWidth { get; set; }

        /// <summary>Script run when the link is clicked, before it is followed ("return false" cancels it).</summary>
        public string OnClientClick { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            switch (this.HyperLinkType)
            {
                case HyperLinkTypes.Button:
                case HyperLinkTypes.Styled:
                    this.CssClass = (this.CssClass + " button solid").Trim();
                    break;
                case HyperLinkTypes.Secondary:
                    this.CssClass = (this.CssClass + " button solid grey").Trim();
                    break;
                case HyperLinkTypes.ActionLink:
                case HyperLinkTypes.FakeLink:
                    this.CssClass = (this.CssClass + " fake-link").Trim();
                    break;
                case HyperLinkTypes.Popup:
                case HyperLinkTypes.ModalWindow:
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.open(this.href, '_blank', 'width=" + (this.AutoSizePopupToScreenWidth ? "' + screen.availWidth + '" : this.WindowWidth.ToString()) + ",height=" + this.WindowHeight + ",resizable=yes,scrollbars=" + (this.PopupWindowScrollBars ? "yes" : "no") + "'); return false;");
                    break;
            }
            if (!string.IsNullOrEmpty(this.OnClientClick) && this.HyperLinkType != HyperLinkTypes.Popup && this.HyperLinkType != HyperLinkTypes.ModalWindow)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, this.OnClientClick);
            base.AddAttributesToRender(writer);
        }
    }
}
