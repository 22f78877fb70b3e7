/*
 * An info-icon link that shows its Text as a tooltip. Text is kept in a private field instead of
 * the base link text. After the link, a script creates a Tip for the element's id with that text,
 * hooked to the top-right corner. CreateProtoTip builds the same script for any element id.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ProtoTip : ImageTextHyperlink
    {
        private string _Text;

        public ProtoTip()
        {
            ImageUrl = "/Resources/Images/Icons/info.png";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Fixing the ID in Init gives the link a ClientID for the script written at render.
            EnsureID();
        }

        public override string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write(CreateProtoTip(ClientID, Text));
        }

        public static string CreateProtoTip(string elId, string text)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<script type=\"text/javascript\">");
            builder.Append("new Tip('");
            builder.Append(elId);
            builder.Append("', ");
            builder.Append("'");
            // The text is escaped for the single-quoted script string; the element id is written
            // as it is.
            builder.Append(CUtil.JavaScript.Escape(text));
            builder.Append("', ");
            builder.Append("{hook:{target: 'topRight'}");
            builder.Append("});");
            builder.Append("</script>");
            return builder.ToString();
        }
    }
}
