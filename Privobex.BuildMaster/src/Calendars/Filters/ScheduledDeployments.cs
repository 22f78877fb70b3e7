using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Calendars.Filters
{
    /// <summary>
    /// The promotions scheduled in the range (at /builds/promote/schedule), narrowed by the view's application,
    /// pipeline and stage; one entry each, on the day it is due.
    /// </summary>
    public sealed class ScheduledDeployments : ViewItem
    {
        public override ViewItemType Type => ViewItemType.ScheduledDeployments;

        public override IList<Entry> GetEntries(View view, DateRange range)
        {
            return DB.Calendars26_GetScheduledPromotions(null, range.Start.UtcDateTime, range.End.UtcDateTime)
                .Where(p => view.Scope.ApplicationId == null || view.Scope.ApplicationId == p.Application_Id)
                .Where(p => view.Scope.PipelineName == null || string.Equals(view.Scope.PipelineName, p.Pipeline_Name, StringComparison.OrdinalIgnoreCase))
                .Where(p => view.Scope.PipelineStageName == null || string.Equals(view.Scope.PipelineStageName, p.PipelineStage_Name, StringComparison.OrdinalIgnoreCase))
                .Select(p => new Entry(view)
                {
                    DateRange = new DateRange(p.PromoteOn_Date),
                    Summary = $"{p.Application_Name} {p.Release_Number} #{p.Build_Number} to {p.PipelineStage_Name}"
                })
                .ToList();
        }
    }
}
