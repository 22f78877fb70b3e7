using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.ScheduledBuilds;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Runs each active recurring build schedule when it falls due (<see cref="ScheduledBuildManager"/> creates
/// the builds of the application's active releases). A schedule is due on the days its recurrence names
/// (every N days, every N weeks on the days of its mask, every N months on a day, the last day or a
/// weekday of a week), once at its start time or every interval between its start and end times (server
/// local time, minutes after midnight), when its last run (or, before the first, its creation) came before that time.
/// </summary>
public sealed class ScheduledBuildDispatcher() : TaskRunner(TaskRunnerNames.ScheduledBuildDispatcher, TimeSpan.FromMinutes(1))
{
    public override Task RunAsync(CancellationToken cancellationToken)
    {
        var now = DateTime.Now;
        foreach (var schedule in new DB.Context(false).BuildSchedules_GetBuildSchedules(null, "Recurring").ToList())
        {
            if (!schedule.Active_Indicator || schedule.Schedule_Id == null || schedule.Application_Id == null)
                continue;

            var dueTime = GetDueTime(schedule, now);
            // A schedule that never ran counts from when it was saved: it first runs at its next slot after that.
            if (dueTime == null || (schedule.LastExecution_Date ?? schedule.Created_Date)?.ToLocalTime() >= dueTime)
                continue;

            try
            {
                ScheduledBuildManager.ExecuteScheduledBuild(schedule.Application_Id.Value, schedule.Schedule_Id.Value);
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, $"Build schedule \"{schedule.Schedule_Name}\" failed: {ex.Message}", "Service", ex.ToString(), ex);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>The latest time today at or before <paramref name="now"/> when the schedule is due, or null when it is not due today.</summary>
    public static DateTime? GetDueTime(BuildSchedules_Extended schedule, DateTime now)
    {
        if (schedule.StartTime_Minutes == null || !IsDueOnDay(schedule, now.Date))
            return null;

        var minutes = (int)now.TimeOfDay.TotalMinutes;
        var start = schedule.StartTime_Minutes.Value;
        if (minutes < start)
            return null;

        var slot = start;
        if (schedule.DailyInterval_Minutes > 0)
        {
            var last = Math.Min(minutes, schedule.EndTime_Minutes ?? 1439);
            slot = last < start ? start : start + (last - start) / schedule.DailyInterval_Minutes.Value * schedule.DailyInterval_Minutes.Value;
        }
        return now.Date.AddMinutes(slot);
    }

    private static bool IsDueOnDay(BuildSchedules_Extended schedule, DateTime today)
    {
        var every = Math.Max(1, int.TryParse(schedule.RecurrenceFrequency_Value, out var n) ? n : 1);
        var lastDay = schedule.LastExecution_Date?.ToLocalTime().Date;
        switch (schedule.Recurrence_Type)
        {
            case "Daily":
                return lastDay == null || lastDay == today || (today - lastDay.Value).Days >= every;

            case "Weekly":
                var mask = schedule.RecurrenceWeeklyDay_Mask ?? string.Empty;
                if (mask.Length <= (int)today.DayOfWeek || mask[(int)today.DayOfWeek] != 'Y')
                    return false;
                if (lastDay == null)
                    return true;
                var weeks = (today.AddDays(-(int)today.DayOfWeek) - lastDay.Value.AddDays(-(int)lastDay.Value.DayOfWeek)).Days / 7;
                return weeks == 0 || weeks >= every;

            case "Monthly":
                if (lastDay != null)
                {
                    var months = (today.Year - lastDay.Value.Year) * 12 + today.Month - lastDay.Value.Month;
                    if (months != 0 && months < every)
                        return false;
                }
                var daysInMonth = DateTime.DaysInMonth(today.Year, today.Month);
                if (schedule.RecurrenceMonthlyRelativityWeek_Type != null)
                {
                    if ((int)today.DayOfWeek != schedule.RecurrenceMonthlyRelativityWeekDay_Value)
                        return false;
                    return schedule.RecurrenceMonthlyRelativityWeek_Type switch
                    {
                        "First" => today.Day <= 7,
                        "Second" => today.Day is > 7 and <= 14,
                        "Third" => today.Day is > 14 and <= 21,
                        "Fourth" => today.Day is > 21 and <= 28,
                        "Last" => today.Day > daysInMonth - 7,
                        _ => false
                    };
                }
                if (schedule.RecurrenceMonthlyRelativityDay_Type != null)
                    return today.Day == daysInMonth;
                return schedule.RecurrenceMonthlyDay_Value != null && today.Day == Math.Min((int)schedule.RecurrenceMonthlyDay_Value, daysInMonth);

            default:
                return false;
        }
    }
}
