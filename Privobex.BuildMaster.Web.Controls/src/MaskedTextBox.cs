/*
 * A text box that registers the wijinputmask client script during pre-render. At render it writes
 * its own input, then a document-ready script that applies wijinputmask to that input with the
 * Mask value.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.BuildMaster.Web.Controls.ClientScripting;
using static Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Web.Controls
{
    public class MaskedTextBox : TextBox
	{
        public MaskedTextBox()
            : base()
        {
        }

        public String Mask { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            Privobex.Web.Controls.CExtensions.IncludeClientResourceInPage(this, ClientScripts.wijmo_wijinputmask);
            base.OnPreRender(e);
        }

		protected override void Render(HtmlTextWriter writer)
		{
            // The script's selector is built from ClientID, so the ID must be fixed before the
            // input element is written.
            this.EnsureID();
            this.EnsureChildControls();
			base.Render(writer);
			this.RenderChildren(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.WriteLine("$(function(){$('#" + this.ClientID + "').wijinputmask({");
            // Mask goes through JavaScript.JsonEncode before it is placed between the single
            // quotes of the mask option.
            writer.WriteLine("mask:'{0}'", JavaScript.JsonEncode( this.Mask, true ));
            writer.WriteLine("});});");
            writer.RenderEndTag();
        }
	}
}
