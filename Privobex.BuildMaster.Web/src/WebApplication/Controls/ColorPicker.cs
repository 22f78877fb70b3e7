/*
 * Provides a text box validated as an HTML hex color and turned into a client-side color picker by
 * a script emitted after the box. The Web Forms path (Render plus OnPreRender) and the WriteHtml
 * path (plus GetClientResources) each emit the script and load ColorPicker.js on their own.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ColorPicker : ValidatingTextBox, ISimpleClientResourceConsumer
    {
        public ColorPicker()
        {
            // Matches "#" followed by three or six hex digits, such as "#fff" or "#1a2b3c".
            this.ValidationExpression = "#([0-9A-Fa-f]{3}){1,2}";
            this.ValidatorText = "Value is not a valid HTML hex color.";
        }

        public string Color
        {
            // Blank or whitespace-only text reads as null, so callers never see an empty color
            // string.
            get { return string.IsNullOrWhiteSpace(this.Text) ? null : this.Text.Trim(); }
            set { this.Text = value?.Trim() ; }
        }

        /// <summary>
        /// This Web Forms path targets the element by ClientID, since that is the id the rendered
        /// input carries.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$('#" + this.ClientID + "').ColorPicker();");
            writer.Write("</script>");
        }
        /// <summary>
        /// This path targets the element by ID rather than ClientID.
        /// </summary>
        protected override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$('#" + this.ID + "').ColorPicker();");
            writer.Write("</script>");
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Registering during pre-render puts the script in the page before the inline call in
            // Render runs.
            this.IncludeClientResourceInPage(new JavascriptResource("/resources/mapped/Controls/ColorPicker.js"));
        }

        /// <summary>
        /// Lists the same script for the WriteHtml path, which does not pass through OnPreRender.
        /// </summary>
        IEnumerable<ClientResource> ISimpleClientResourceConsumer.GetClientResources()
        {
            return new JavascriptResource[]{
				new JavascriptResource("/resources/mapped/Controls/ColorPicker.js"),
            };
        }
    }
}
