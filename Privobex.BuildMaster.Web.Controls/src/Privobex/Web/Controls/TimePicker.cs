/*
 * Text box for a time of day, backed by a jQuery timepicker in the browser and by server-side
 * checking that the text parses as a time.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.Web.Controls
{
    public class TimePicker : ValidatingTextBox
    {
        public TimePicker()
        {
            this.Width = Unit.Pixel(85);

            this.PreRender += new EventHandler(TimePicker_PreRender);
            this.ServerValidate += new ServerValidateEventHandler(TimePicker_ServerValidate);
        }

        private void TimePicker_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // Whitespace-only input passes only when the field is optional; any other text must
            // parse through TimeFromMidnight.
            if (this.Text.Trim() == string.Empty)
            {
                args.IsValid = !this.Required;
                return;
            }

            args.IsValid = this.TimeFromMidnight.HasValue;
        }

        private void TimePicker_PreRender(object sender, EventArgs e)
        {
            // The ID has to exist before Render, because the init script finds the element by
            // ClientID.
            this.EnsureID();
            this.IncludeClientResourceInPage(ControlResources.jquery_timepicker);
        }

        /// <summary>
        /// Gets or sets the control's time, as a TimeSpan structure corresponding to the time's offset from midnight.
        /// </summary>
        public TimeSpan? TimeFromMidnight
        {
            get
            {
                DateTime time;

                // Parsing uses DateTime.TryParse with the current culture and keeps only the time
                // of day, so "14:05" gives 14:05:00 and any date part is dropped.
                return
                    DateTime.TryParse(this.Text, out time) ?
                    (TimeSpan?)time.TimeOfDay :
                    null;
            }
            set
            {
                if (!value.HasValue)
                {
                    this.Text = null;
                    return;
                }

                // Writes 24-hour H:mm and drops seconds and whole days, so 1 day 9h 5m 30s becomes
                // "9:05".
                this.Text = value.Value.Hours.ToString() + ":" + value.Value.Minutes.ToString("00");
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            // render the javascript to initialize the control, which is rendered AFTER the VTB
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$('#{0}').timepicker();", this.ClientID);
            writer.Write("</script>");
        }
    }
}
