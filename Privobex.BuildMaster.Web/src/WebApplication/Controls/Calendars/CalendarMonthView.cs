/*
 * Renders one month of a calendar as a table of week rows by day columns, headed by the calendar
 * name, month navigation links and a legend of its views. Initialize builds the empty cells
 * through GetDateInfo, then gathers the entries that every view item of every view yields for the
 * month's range. It adds each entry to the cells whose date the entry occurs on, and only then
 * turns each cell into a CalendarViewDate. With no calendar nothing is added, and a calendar
 * without views gets only a warning box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Web.WebApplication.Pages.Calendars;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Calendars;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using System.Globalization;
using Privobex.Web;
using Calendar = Privobex.BuildMaster.Calendars.Calendar;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    /// <summary>
    /// Contains 4 to 6 weeks (one month) worth of entries.
    /// </summary>
    internal sealed class CalendarMonthView : Div
    {
        /// <summary>
        /// Used for the header cell count, the width of each row and the modular arithmetic in
        /// GetDateInfo.
        /// </summary>
        private const int DaysInWeek = 7;

        /// <summary>
        /// Only stores its arguments; the child controls are built later in Initialize.
        /// </summary>
        public CalendarMonthView(Calendar c, MonthInfo month, UserContext userContext)
        {
            this.Classes.Add("calendar-month-view");

            this.Calendar = c;
            this.Month = month;
            this.UserContext = userContext;
        }

        public MonthInfo Month { get; }
        public Calendar Calendar { get; }
        public UserContext UserContext { get; }
        /// <summary>
        /// Computed again on each access from Month; both the entry query and the date grid use it.
        /// </summary>
        public DateRange Range => DateRange.FromMonth(this.Month.Year, this.Month.Month);
        /// <summary>
        /// Read from the current culture, so the grid's first column and the header names depend on
        /// the request's culture.
        /// </summary>
        public DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        protected override void Initialize()
        {
            base.Initialize();

            if (this.Calendar == null)
                return;
            
            // Decides whether the management links below are shown.
            bool isManageable = this.Calendar.IsManangeableByUser(this.UserContext);

            // Without views no entries can exist, so a warning with a "Manage Views" link takes
            // the place of the grid.
            if (this.Calendar.Views.Count == 0)
            {
                this.Controls.Add(
                    InfoBox.Warning(
                        new P("The " + this.Calendar.Data.Calendar_Name + " calendar has no associated views."),
                        new ActionButtonContainer(new ButtonLink(CalendarViewsPage.BuildUrl(this.Calendar.Data.Calendar_Id), "Manage Views") { Visible = isManageable })
                    )
                );
            }
            else
            {
                // generate entry list
                var dates = this.GetDateInfo();
                // Materialised once with ToList because the loop below walks the whole list again
                // for every date; a lazy query would rerun GetViewItems and GetEntries each time.
                var entries = this.Calendar.Views
                    .Select(v => new { View = v, ViewItems = v.GetViewItems() })
                    .SelectMany(a => a.ViewItems, (a, vi) => new { a, vi })
                    .SelectMany(a => a.vi.GetEntries(a.a.View, Range), (a, e) => e)
                    .ToList();

                // render the table
                var table = new Table(new Tr(dates.Take(DaysInWeek).Select(d => new Th(d.DayName)))) { Class = "calendar" };

                // Grid dates come in week order, so grouping by Week yields one table row per week
                // with seven cells each.
                foreach (var weekEntries in dates.GroupBy(d => d.Week).Select(w => w))
                {
                    var tr = new Tr();
                    foreach (var date in weekEntries)
                    {
                        foreach (var entry in entries)
                        {
                            // An entry spanning several days is added to the cell of each date it
                            // occurs on, so it appears once per day.
                            if (entry.DateRange.OccursOnDate(date.Date))
                                date.Entries.Add(entry);
                        }
                        // Passing the month number lets the cell mark leading and trailing days
                        // that belong to neighbouring months.
                        tr.Controls.Add(new Td(new CalendarViewDate(date, this.Month.Month)));
                    }
                    table.Controls.Add(tr);
                }

                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(this.Calendar.Data.Calendar_Name + " Calendar",
                            new ActionButtonContainer(
                                new A(ViewCalendarPage.BuildUrl(this.Calendar.Data.Calendar_Id), "today"),
                                new Span(" | ") { Visible = isManageable },
                                new ModalHyperLink(EditCalendarPage.BuildUrl(this.Calendar.Data.Calendar_Id), "edit details") { Visible = isManageable }
                            )
                        ),
                        new Table(
                            new Tr(
                                new Td(new A(ViewCalendarPage.BuildUrl(this.Calendar.Data.Calendar_Id, this.Month.Previous.Year, this.Month.Previous.Month) + "#month-heading", "<")) { Class = "previous-month" },
                                new Td((object)this.Month) { Class = "month-name" },
                                new Td(new A(ViewCalendarPage.BuildUrl(this.Calendar.Data.Calendar_Id, this.Month.Next.Year, this.Month.Next.Month) + "#month-heading", ">")) { Class = "next-month" }
                            )
                        )
                        {
                            // Matches the "#month-heading" fragment on the previous and next
                            // links, so the page opens scrolled to this heading after switching
                            // months.
                            ID = "month-heading"
                        },
                        table,
                        new CalendarViewLegend(this.Calendar, isManageable),
                        new Div(new ActionButtonContainer(new ButtonLink(ManageCalendarsPage.BuildUrl(), "Manage Calendars"))) { Class = "right" },
                        new Div { Class = "clear" }
                    )
                );
            }
        }

        /// <summary>
        /// Builds a grid of as many weeks as the month spans by 7 days starting on the culture's
        /// first day of week.
        /// </summary>
        private List<DateEntryInfo> GetDateInfo()
        {
            // The offset counts grid days before the 1st: a month starting on Wednesday (3) with
            // weeks starting Monday (1) gives (3 - 1 + 7) % 7 = 2; adding 7 keeps the result
            // non-negative when the first day of week is later than the month's start.
            var range = this.Range;
            int firstWeekOffset = ((int)this.Range.Start.DayOfWeek - (int)FirstDayOfWeek + DaysInWeek) % DaysInWeek;

            // The week count is the ceiling of (offset + days in month) / 7; with offset 2 and 31
            // days that is (2 + 31 + 6) / 7 = 5 rows. Each cell's date is the 1st moved by index
            // minus offset, so index 0 lies 2 days before the 1st.
            return Enumerable.Range(0, (firstWeekOffset + DateTime.DaysInMonth(range.Start.Year, range.Start.Month) + DaysInWeek - 1) / DaysInWeek)
                .SelectMany(week => Enumerable.Range(0, DaysInWeek), (week, day) => new { week, day })
                .Select(a => new { a, index = a.week * DaysInWeek + a.day })
                .Select(a => new { a, date = range.Start.Date.AddDays(-1 * firstWeekOffset + a.index) })
                .Select(a => new DateEntryInfo(a.a.a.week, a.a.a.day, a.date))
                .ToList();
        }
    }
}
