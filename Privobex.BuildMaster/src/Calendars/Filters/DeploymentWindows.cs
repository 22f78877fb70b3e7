/*
 * Builds calendar entries for deployment windows. It loads the pipelines used by applications and
 * keeps those found in the pipeline cache that match the view's scope by application, pipeline
 * name, stage name and environment. For each matching stage, every gate window is expanded into at
 * most one entry per day of the requested range.
 */
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Calendars.Filters
{
    public sealed class DeploymentWindows : ViewItem
    {
        public override ViewItemType Type => ViewItemType.DeploymentWindows;

        public override IList<Entry> GetEntries(View view, DateRange range)
        {
            var rawPipelines = DB.Pipelines_GetPipelinesUsedByApplications();
            // When no environment is found the name stays null, which turns off the environment
            // test on stage targets below.
            var environmentName = DB.Environments_GetEnvironment(view.Scope.EnvironmentId).Environments_Extended.FirstOrDefault()?.Environment_Name;

            // A null scope field skips that test, and name comparisons ignore case.
            var pipelines = from pia in rawPipelines
                            where view.Scope.ApplicationId == null || view.Scope.ApplicationId == pia.Application_Id
                            let pipelineInfo = Pipelines.PipelineCache.GetPipeline((ApplicationId)pia.Application_Id, pia.Pipeline_Name)
                            where pipelineInfo.Exists
                            where view.Scope.PipelineName == null || string.Equals(view.Scope.PipelineName, pipelineInfo.Name, StringComparison.OrdinalIgnoreCase)
                            let stages = from s in pipelineInfo.Pipeline.Stages
                                         where view.Scope.PipelineStageName == null || string.Equals(view.Scope.PipelineStageName, s.Name, StringComparison.OrdinalIgnoreCase)
                                         where environmentName == null || s.Targets.Any(t => string.Equals(t.EnvironmentName, environmentName, StringComparison.OrdinalIgnoreCase))
                                         select s
                            select new
                            {
                                pipelineInfo = pipelineInfo,
                                stages = stages
                            };

            var entries = new List<Entry>();

            foreach (var pipeline in pipelines)
            {
                foreach (var stage in pipeline.stages)
                {
                    // Each window is expanded on its own, so a stage with two windows yields two
                    // entries on a matching day.
                    foreach (var window in stage.Gate.DeploymentWindows)
                    {
                        entries.AddRange(ExpandEntries(view, window, range));
                    }
                }
            }

            return entries;

            static IEnumerable<Entry> ExpandEntries(View view, Pipelines.DeploymentWindow window, DateRange range)
            {
                // Steps one day at a time from range.Start while before End, so a month range
                // gives one candidate per day.
                for (var d = range.Start; d < range.End; d = d.AddDays(1))
                {
                    // Days holds day names compared with the current culture's names ignoring
                    // case; a null or empty Days allows every day.
                    if (window.Days?.Length > 0 && !window.Days.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(d.DayOfWeek), StringComparer.CurrentCultureIgnoreCase))
                        continue;

                    // A window without both a start and an end time produces no entries.
                    if (window.Start == null || window.End == null)
                        continue;

                    // Takes the day's date with the window's own offset and adds its time of day,
                    // so a 09:00 +02:00 start becomes 09:00 +02:00 on that day.
                    var start = new DateTimeOffset(d.Date, window.Start.Value.Offset).Add(window.Start.Value.TimeOfDay);
                    var end = new DateTimeOffset(d.Date, window.End.Value.Offset).Add(window.End.Value.TimeOfDay);

                    yield return new Entry(view)
                    {
                        DateRange = new DateRange(start, end),
                        Summary = start.LocalDateTime.ToShortTimeString() + " - " + end.LocalDateTime.ToShortTimeString()
                    };
                }
            }
        }
    }
}
