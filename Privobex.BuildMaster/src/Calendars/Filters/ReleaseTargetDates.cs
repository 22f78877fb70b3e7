using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Calendars.Filters
{
    /// <summary>
    /// The target dates of releases that fall in the range, narrowed by the view's application and pipeline;
    /// one entry each, from its start to its end date (or on its start date alone).
    /// </summary>
    public sealed class ReleaseTargetDates : ViewItem
    {
        public override ViewItemType Type => ViewItemType.ReleaseTargetDates;

        public override IList<Entry> GetEntries(View view, DateRange range)
        {
            return DB.Calendars_GetReleaseTargetDates(range.Start.UtcDateTime, range.End.UtcDateTime, view.Scope.ApplicationId, view.Scope.EnvironmentId, view.Scope.PipelineName, view.Scope.PipelineStageName)
                .Where(t => t.Start_Date != null)
                .Select(t => new Entry(view)
                {
                    DateRange = new DateRange(t.Start_Date.Value, t.End_Date ?? t.Start_Date.Value),
                    Summary = $"{t.Application_Name} {t.Release_Number} {t.Target_Name}"
                })
                .ToList();
        }
    }
}
