/*
 * A password box with a Mask checkbox. After the input it renders a checkbox, a label and a
 * document-ready script that switches the input between password and text types when the checkbox
 * is clicked. The masked state is held in a hidden field as Y or N: the script updates it, and the
 * server reads it back at render, so an unmasked choice lasts across postbacks. The current Text
 * is written both as a value attribute and again by the script.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class PasswordTextBox : ValidatingTextBox
    {
        /// <summary>
        /// The hidden field is created in Init, so it is in the control tree before posted values
        /// are loaded.
        /// </summary>
        private HiddenField hdnMasked;

        public PasswordTextBox() : base()
        {
            this.Init += new EventHandler(PasswordTextBox_Init);
        }

        /// <summary>
        /// TextMode is sealed and fixed to Password. Any other assignment throws, so TextMode
        /// cannot be used to turn masking off.
        /// </summary>
        public sealed override System.Web.UI.WebControls.TextBoxMode TextMode
        {
            get
            {
                return System.Web.UI.WebControls.TextBoxMode.Password;
            }
            set
            {
                if (value != System.Web.UI.WebControls.TextBoxMode.Password)
                {
                    throw new InvalidOperationException("Can only be set to password");
                }
            }
        }

        private void PasswordTextBox_Init(object sender, EventArgs e)
        {
            hdnMasked = new HiddenField();
            hdnMasked.Value = "Y";
            this.Controls.Add(hdnMasked);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            // A password-mode TextBox leaves out the value attribute, so it is added here when
            // Text is not empty.
            if (this.Text.Length > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "chk_" + this.ClientID);

            // The checkbox starts checked while the hidden field holds Y, which is its initial
            // value.
            if (hdnMasked.Value == "Y")
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.For, "chk_" + this.ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            writer.Write("Mask");
            writer.RenderEndTag();

            writer.WriteLine();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
            writer.RenderBeginTag(HtmlTextWriterTag.Script);
            writer.WriteLine("$(function(){");

            writer.Indent++;

            writer.WriteLine("var fnSetPass = function(type){");

            writer.Indent++;
            writer.WriteLine("var $txt = $('#{0}');",ClientID);
            // The input is rebuilt instead of having its type changed. The listed attributes are
            // copied across, and the same id is reused so later lookups find the new element.
            writer.WriteLine("var $new = $('<input type=\"'+type+'\" id=\"{0}\" />')",ClientID);

            writer.WriteLine("var nm, nms = ['accesskey','class','dir','ltr','lang','style','tabindex','title','accept','align','alt','checked','disabled','maxlength','name','readonly','size','src','value'];");
            // pop() empties the list, which ends the loop once every name has been tried.
            // Attributes that are missing or empty are not copied.
            writer.WriteLine("while (nm = nms.pop()) if ($txt.attr(nm)) $new.attr(nm, $txt.attr(nm));");

            writer.WriteLine("$txt.replaceWith( $new );");

            // The new state is recorded here so the server can restore it on the next render.
            writer.WriteLine("$('#{0}').val(type=='password'?'Y':'N');", hdnMasked.ClientID);
            writer.Indent--;
            writer.WriteLine("};");


            writer.WriteLine("$('#chk_{0}')", ClientID);
            writer.Indent++;
            writer.WriteLine(".click(function(){ fnSetPass(this.checked?'password':'text');});");
            writer.Indent--;
            // The value is set again by script, escaped for a single-quoted string, so it survives
            // the element swap.
            writer.WriteLine("$('#{0}').val('{1}');", ClientID, CUtil.JavaScript.Escape(Text));

            // The server always renders a password input, so when the saved state is N the script
            // switches it to text.
            if (hdnMasked.Value == "N")
                writer.WriteLine("fnSetPass('text');");

            writer.Indent--;
            writer.WriteLine("});");
            writer.RenderEndTag();
        }
    }
}
