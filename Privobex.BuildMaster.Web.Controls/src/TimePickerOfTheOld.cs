/*
 * Time-of-day text box that parses input with its own regular expression, takes 24-hour or AM/PM
 * forms with optional seconds, and checks the input on the server. Setting TimeFromMidnight
 * formats the time with the current culture's short time pattern. Reading it uses the same parser
 * as validation.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class TimePickerOfTheOld : ValidatingTextBox
    {
        public TimePickerOfTheOld()
        {
            this.ServerValidate += new ServerValidateEventHandler(TimePicker_ServerValidate);
            this.Width = Unit.Pixel(100);
        }

        /// <summary>
        /// Gets or sets the control's time, as a TimeSpan structure corresponding to the time's offset from midnight.
        /// </summary>
        public TimeSpan? TimeFromMidnight
        {
            get
            {
                return TryParseTime(this.Text);
            }
            set
            {
                // The fixed date is there only to reach ToShortTimeString; days in the TimeSpan
                // are ignored.
                if (value.HasValue)
                    this.Text = new DateTime(2000, 1, 1, value.Value.Hours, value.Value.Minutes, value.Value.Seconds).ToShortTimeString();
                else
                    this.Text = string.Empty;
            }
        }

        private void TimePicker_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // Blank or whitespace-only text is valid only when the field is not required.
            if (this.Text.Trim() == string.Empty)
            {
                args.IsValid = !this.Required;
                return;
            }

            args.IsValid = TryParseTime(this.Text).HasValue;
        }

        private static TimeSpan? TryParseTime(string s)
        {
            Match m = TimeRegex.Match(s);
            if (!m.Success)
                return null;

            int h = int.Parse(m.Groups["h"].Value);
            int min = int.Parse(m.Groups["m"].Value);
            int sec = m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value) : 0;
            bool ampm = m.Groups["t"].Success;
            bool pm = ampm && string.Equals(m.Groups["t"].Value, "PM", StringComparison.OrdinalIgnoreCase);

            // Hour 0 is accepted in 24-hour form; with AM/PM, hour 0 and hours 13
            // to 23 are rejected.
            if (h > 23 || min > 59 || sec > 59)
                return null;
            else if (ampm == true && (h == 0 || h > 12))
                return null;
            else if (ampm)
            {
                // Converts 12-hour to 24-hour time: "12:30 AM" becomes 00:30, "12:15 pm" stays
                // 12:15, and "7:05:09PM" becomes 19:05:09.
                if (h == 12)
                    h = 0;
                if (pm)
                    h += 12;
            }

            return new TimeSpan(h, min, sec);
        }

        /// <summary>
        /// Allows whitespace around the value, an optional seconds part and an optional AM/PM
        /// suffix in any case; ExplicitCapture keeps only the named groups that TryParseTime reads.
        /// </summary>
        private static readonly Regex TimeRegex = new Regex(
            @"^\s*(?<h>[0-9]+):(?<m>[0-9]+)(:(?<s>[0-9]+))?(\s*(?<t>[AaPp][Mm]))?\s*$",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture
        );
    }
}
