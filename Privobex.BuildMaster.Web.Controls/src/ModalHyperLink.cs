using System;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Web.Controls.ClientScripting;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Link that opens its URL in a framed dialog. When UpdateOnClose is set, the onclick script
    /// names a part of the page to render again.
    /// </summary>
    public class ModalHyperLink : ImageTextHyperlink
    {
        public int ModalWidth { get; set; }
        public int ModalHeight { get; set; }

        public ModalHyperLink()
        {
            // Registers the dialog script and ensures an ID, so the link can be addressed from
            // script.
            PreRender +=
              delegate
              {
                  ((IClientResourceManagerHost)Page).IncludeScript(PrivobexLibWebCR.inedojq_frameddialog);
                  EnsureID();
              };

            // The default dialog size is 600 by 450.
            ModalWidth = 600;
            ModalHeight = 450;
        }

        public PartialRenderDirective UpdateOnClose { get; set; }
        public string Href { get { return this.NavigateUrl; } set { this.NavigateUrl = value; } }
        public bool Resizable { get; set; }
        public bool RefreshOnClose { get; set; }
        public string RedirectToOnClose { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Any onclick set through Attributes is dropped, so only the dialog handler is
            // written.
            this.Attributes.Remove("onclick");
            base.AddAttributesToRender(writer);

            // The values are escaped for JavaScript and then HTML-encoded, because they sit in a
            // quoted script string inside an HTML attribute. The part of the page to render again
            // is named only when UpdateOnClose is set, the page to go to on close only when
            // RedirectToOnClose is (a URL, only escaped: the writer encodes the attribute). "return
            // false" stops normal navigation.
            writer.AddAttribute(
              HtmlTextWriterAttribute.Onclick,
              String.Format(
                "$.inedojq_frameddialog(this.href,{{{0}width: {1}, height: {2}, resizable: {3}, refreshOnClose: {4}{5} }});return false;",
                UpdateOnClose == null ? "" : String.Format(
                  "partialRender:{{selector:'{0}',headerArgs:'{1}'}}, ",
                  HttpUtility.HtmlEncode(CUtil.JavaScript.Escape(UpdateOnClose.GetSelector())),
                  HttpUtility.HtmlEncode(CUtil.JavaScript.Escape(UpdateOnClose.Data))
                ),
                this.ModalWidth, 
                this.ModalHeight,
                this.Resizable ? "true" : "false",
                this.RefreshOnClose ? "true" : "false",
                String.IsNullOrEmpty(this.RedirectToOnClose) ? "" : ", redirectOnClose: '" + CUtil.JavaScript.Escape(this.RedirectToOnClose) + "'"
              )
            );
        }
    }
}
