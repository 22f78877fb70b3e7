/*
 * A start and end pair of offsets; DateTime arguments are given a zero offset, and single-date
 * constructors set End equal to Start.
 */
namespace Privobex.BuildMaster.Calendars
{
    public struct DateRange(DateTimeOffset start, DateTimeOffset end)
    {
        public DateRange(DateTime start) 
            : this(new DateTimeOffset(start, TimeSpan.Zero))
        {
        }

        public DateRange(DateTime start, DateTime end) 
            : this(new DateTimeOffset(start, TimeSpan.Zero), new DateTimeOffset(end, TimeSpan.Zero))
        {
        }

        public DateRange(DateTimeOffset start) 
            : this(start, start)
        {
        }

        public DateTimeOffset Start { get; } = start;

        public DateTimeOffset End { get; } = end;

        public bool OccursOnDate(DateTimeOffset date)
        {
            // Compares whole days: a range from the 3rd at 14:00 to the 5th at 09:00 matches any
            // moment from midnight of the 3rd up to, but not including, midnight after the 5th.
            return date >= this.Start.Date && date < this.End.Date.AddDays(1);
        }

        public static DateRange FromMonth(int year, int month)
        {
            var start = new DateTimeOffset(year, month, 1, 0, 0, 0, TimeSpan.Zero);
            // Ends on day 1 of the next month, so loops that stop before End visit exactly the
            // days of the month.
            return new DateRange(start, start.AddMonths(1));
        }
    }
}
