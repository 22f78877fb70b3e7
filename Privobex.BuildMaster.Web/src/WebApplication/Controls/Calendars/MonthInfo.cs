/*
 * Represents a calendar month as a year and month pair, with stepping to the neighbouring months
 * and a culture-formatted month name.
 */
using System;
using System.Globalization;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal struct MonthInfo
    {
        /// <summary>
        /// Read from the clock on each access, so it always reflects the current UTC month.
        /// </summary>
        public static MonthInfo Current
        {
            get
            {
                var now = DateTime.UtcNow;
                return new MonthInfo(now.Year, now.Month);
            }
        }

        /// <summary>
        /// The values are not range-checked. Name throws for a month outside 1 to 13, such as the
        /// zero in default(MonthInfo).
        /// </summary>
        public MonthInfo( int year, int month )
        {
            this.Year = year;
            this.Month = month;
        }

        public int Year { get; }
        public int Month { get; }

        /// <summary>
        /// Only December rolls over: (Y, 12) becomes (Y+1, 1), while any other month keeps its
        /// year. Previous mirrors this at January.
        /// </summary>
        public MonthInfo Next => new MonthInfo(
            this.Month == 12 ? this.Year + 1 : this.Year,
            this.Month == 12 ? 1 : this.Month + 1
        );

        public MonthInfo Previous => new MonthInfo(
            this.Month == 1 ? this.Year - 1 : this.Year,
            this.Month == 1 ? 12 : this.Month - 1
        );

        public string Name => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName( this.Month );

        public override string ToString()
        {
            return this.Name + " " + this.Year;
        }
    }
}
