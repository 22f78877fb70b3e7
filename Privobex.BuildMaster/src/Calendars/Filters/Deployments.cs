using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Calendars.Filters
{
    /// <summary>
    /// The completed deployments of stage targets in the range, narrowed by the view's scope; one entry each,
    /// on the day it started.
    /// </summary>
    public sealed class Deployments : ViewItem
    {
        public override ViewItemType Type => ViewItemType.Deployments;

        public override IList<Entry> GetEntries(View view, DateRange range)
        {
            return DB.Calendars_GetDeployments(Domains.ExecutionRunState.Completed, range.Start.UtcDateTime, range.End.UtcDateTime, view.Scope.ApplicationId, view.Scope.EnvironmentId, view.Scope.PipelineName, view.Scope.PipelineStageName)
                .Select(d => new Entry(view)
                {
                    DateRange = new DateRange(d.ExecutionStart_Date),
                    Summary = $"{d.Application_Name} {d.Release_Number} #{d.Build_Number} to {d.PipelineStage_Name}"
                })
                .ToList();
        }
    }
}
