/*
 * Renders one day cell of the month grid: the day number above a block for each entry, with
 * classes marking days outside the shown month and the current day.
 */
using System;
using Privobex.BuildMaster.Calendars;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal sealed class CalendarViewDate : Div
    {
        public CalendarViewDate(DateEntryInfo info, int month)
        {
            this.Classes.Add("calendar-date");

            // Leading and trailing cells from neighbouring months get the "different-month" class.
            if (info.Date.Month != month)
                this.Classes.Add("different-month");

            // The current day is taken from the UTC clock, and DateTimeOffset equality compares
            // instants, so the offset of the cell's date affects the match.
            if (info.Date == DateTimeOffset.UtcNow.Date)
                this.Classes.Add("today");

            this.Controls.Add(new Div(info.Date.Day) { Class = "day-number" });

            var container = new Div() { Class = "entries-container" };

            foreach (var e in info.Entries)
                container.Controls.Add(new CalendarViewDateEntry(e));

            this.Controls.Add(container);
        }
    }
}
