/*
 * Shows a warning in a div when the license is marked invalid, and disables an optional linked
 * control. Validity is stored as the inverse of Visible, so setting LicenseValid to true hides the
 * control and it renders nothing. The message is HTML-encoded before it is written.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class LicenseWarning : WebControl
    {
        public bool LicenseValid
        {
            get { return !this.Visible; }
            set { this.Visible = !value; }
        }
        public WebControl ControlToDisable { get; set; }
        public String WarningMessage { get; set; }

        public LicenseWarning()
        {
            this.WarningMessage = "The current license does not permit this functionality.";
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Disabling waits for pre-render, so it reflects any LicenseValid change made while
            // page events ran.
            if (!this.LicenseValid && this.ControlToDisable != null)
                this.ControlToDisable.Enabled = false;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (this.LicenseValid) return;

            writer.Write(
              "<div class=\"licenseWarning\">" +
              HttpUtility.HtmlEncode( this.WarningMessage ) +
              "</div>"
            );
        }
    }
}
