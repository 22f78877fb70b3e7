/*
 * One calendar item holding a summary, tooltip and date span, tied to the view that made it;
 * ToString prints both ends as UTC short dates.
 */
namespace Privobex.BuildMaster.Calendars
{
    public sealed class Entry(View view)
    {
        public string Summary { get; internal set; }
        public string ToolTip { get; internal set; }
        public DateRange DateRange { get; internal set; }
        public View View { get; } = view;

        public override string ToString() => $"{this.Summary} ({this.DateRange.Start.UtcDateTime.ToShortDateString()} - {this.DateRange.End.UtcDateTime.ToShortDateString()})";
    }
}
