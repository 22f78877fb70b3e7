// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>
    /// A button that opens its URL as a modal page (framed dialog of <see cref="ModalWidth"/> x <see cref="ModalHeight"/>);
    /// when the modal closes, the page refreshes (<see cref="ButtonLink.RefreshOnClose"/>), goes elsewhere
    /// (<see cref="ButtonLink.RedirectToOnClose"/>) or reloads one element (<see cref="UpdateOnClose"/>).
    /// </summary>
    public class OpenModalButtonLink : ButtonLink
    {
        public OpenModalButtonLink()
        {
        }

        public OpenModalButtonLink(string href, params object[] content)
            : base(href, content)
        {
        }

        public int ModalWidth { get; set; }
        public int ModalHeight { get; set; }
        public bool Resizable { get; set; }

        /// <summary>The control (or partial-render directive with Target and Data) to reload when the modal closes.</summary>
        public object UpdateOnClose { get; set; }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return PrivobexLibWebCR.inedojq_frameddialog;
        }

        private void SetModalAttributes()
        {
            var options = ModalOptions(this.ModalWidth, this.ModalHeight, this.Resizable, this.RefreshOnClose);
            if (!string.IsNullOrEmpty(this.RedirectToOnClose))
                options.Add("redirectOnClose:" + HttpUtility.JavaScriptStringEncode(this.RedirectToOnClose, true));
            var update = GetUpdateTarget(this.UpdateOnClose, out var data);
            if (update != null)
            {
                options.Add("partialRender:{selector:" + HttpUtility.JavaScriptStringEncode("#" + update.ClientID, true) +
                    (data == null ? string.Empty : ",headerArgs:" + HttpUtility.JavaScriptStringEncode(data, true)) + "}");
            }
            this.Attributes["onclick"] = "$.inedojq_frameddialog(this.href,{" + string.Join(",", options) + "});return false;";
        }

        /// <summary>The framed dialog's size and close options, shared with <see cref="ModalHyperLink"/>.</summary>
        internal static List<string> ModalOptions(int width, int height, bool resizable, bool refreshOnClose)
        {
            var options = new List<string>();
            if (width > 0)
                options.Add("width:" + width);
            if (height > 0)
                options.Add("height:" + height);
            if (resizable)
                options.Add("resizable:true");
            if (refreshOnClose)
                options.Add("refreshOnClose:true");
            return options;
        }

        private static Control GetUpdateTarget(object updateOnClose, out string data)
        {
            data = null;
            if (updateOnClose is Control c)
                return c;
            if (updateOnClose == null)
                return null;
            var type = updateOnClose.GetType();
            data = type.GetProperty("Data")?.GetValue(updateOnClose) as string;
            return type.GetProperty("Target")?.GetValue(updateOnClose) as Control;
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
