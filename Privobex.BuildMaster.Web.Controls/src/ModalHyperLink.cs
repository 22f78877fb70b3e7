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
                  ((IClientResourceManagerHost)Page).IncludeScript(ClientScripts.inedobm_frameddialog);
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
            // Without UpdateOnClose the link renders as a plain hyperlink with no onclick.
            if (UpdateOnClose == null)
                return;

            // The values are escaped for JavaScript and then HTML-encoded, because they sit in a
            // quoted script string inside an HTML attribute. "return false" stops normal
            // navigation.
            writer.AddAttribute(
              HtmlTextWriterAttribute.Onclick,
              String.Format(
                "$.inedobm_frameddialog(this.href,{{partialrender:{{selector:'{0}',headerArgs:'{1}'}}, width: {2}, height: {3} }});return false;",
                HttpUtility.HtmlEncode(CUtil.JavaScript.Escape(UpdateOnClose.GetSelector())),
                HttpUtility.HtmlEncode(CUtil.JavaScript.Escape(UpdateOnClose.Data)),
                this.ModalWidth, 
                this.ModalHeight
              )
            );
        }
    }
}
