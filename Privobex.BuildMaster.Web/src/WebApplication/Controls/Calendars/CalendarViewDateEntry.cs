/*
 * Renders one calendar entry as a block showing its summary, coloured by its view's background and
 * foreground colours.
 */
using Privobex.BuildMaster.Calendars;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal sealed class CalendarViewDateEntry : Div
    {
        public CalendarViewDateEntry(Entry e)
        {
            this.Classes.Add("entry");
            // With no background color set, white is used; with no foreground color set, a text
            // color contrasting with that background is computed.
            this.Style = "background-color: " + (e.View.BackgroundColor ?? "#ffffff")
                + "; color: " + (e.View.ForegroundColor ?? WUtil.GetContrastingTextColor(e.View.BackgroundColor ?? "#ffffff"))
                + ";";
            this.InnerText = e.Summary;
        }
    }
}
