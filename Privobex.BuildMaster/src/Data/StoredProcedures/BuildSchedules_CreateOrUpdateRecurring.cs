using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Saves a recurring schedule through <see cref="DB.BuildSchedules_CreateOrUpdateRecurring"/>, then the
/// workflow it filters releases by; the older call has no pipeline, release or importer arguments.
/// </summary>
public sealed class BuildSchedules_CreateOrUpdateRecurring(int? Schedule_Id, string Schedule_Name, int? Application_Id,
    int? StartTime_Minutes, int? EndTime_Minutes, int? DailyInterval_Minutes, string Recurrence_Type, int? RecurrenceFrequency_Value,
    string RecurrenceWeeklyDay_Mask, int? RecurrenceMonthlyDay_Value, int? RecurrenceMonthlyRelativityDay_Value, string RecurrenceMonthlyRelativityDay_Type,
    string RecurrenceMonthlyRelativityWeek_Type, int? RecurrenceMonthlyRelativityWeekDay_Value, string ReleaseFilter_ReleaseType_Code,
    int? ReleaseFilter_Workflow_Id, string Active_Indicator)
{
    /// <summary>Returns the schedule's id.</summary>
    public int? Execute()
    {
        var scheduleId = DB.BuildSchedules_CreateOrUpdateRecurring(Schedule_Id, Schedule_Name, Application_Id, StartTime_Minutes, EndTime_Minutes,
            DailyInterval_Minutes, Recurrence_Type, RecurrenceFrequency_Value, RecurrenceWeeklyDay_Mask, RecurrenceMonthlyDay_Value,
            RecurrenceMonthlyRelativityDay_Value, RecurrenceMonthlyRelativityDay_Type, RecurrenceMonthlyRelativityWeek_Type,
            RecurrenceMonthlyRelativityWeekDay_Value, ReleaseFilter_ReleaseType_Code, null, null, null, YNIndicator.TryParse(Active_Indicator));
        StoredProcs.BuildSchedules_SetReleaseFilterWorkflow(scheduleId, ReleaseFilter_Workflow_Id).Execute();
        return scheduleId;
    }
}
