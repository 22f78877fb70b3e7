/*
 * Holds one cell of the month grid: its week row, column, date and a list of entries.
 * CalendarMonthView fills Entries before CalendarViewDate renders them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Privobex.BuildMaster.Calendars;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal sealed class DateEntryInfo
    {
        public DateEntryInfo(int week, int day, DateTimeOffset date)
        {
            this.Week = week;
            this.Day = day;
            this.Date = date;
        }

        /// <summary>
        /// Starts empty and is filled from outside; a date with no matching entries keeps an empty
        /// list.
        /// </summary>
        public IList<Entry> Entries { get; } = new List<Entry>();

        public int Week { get; }
        public int Day { get; }
        public DateTimeOffset Date { get; }
        /// <summary>
        /// Named in the current culture, and used for the grid's header row.
        /// </summary>
        public string DayName => CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(this.Date.DayOfWeek);
    }
}
