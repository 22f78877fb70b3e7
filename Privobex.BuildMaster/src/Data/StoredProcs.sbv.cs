using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the recurring and URL-triggered build schedule pages and their variables control.
/// </summary>
public static partial class StoredProcs
{
    public static BuildSchedules_CreateOrUpdateRecurring BuildSchedules_CreateOrUpdateRecurring(int? Schedule_Id, string Schedule_Name, int? Application_Id,
        int? StartTime_Minutes, int? EndTime_Minutes, int? DailyInterval_Minutes, string Recurrence_Type, int? RecurrenceFrequency_Value,
        string RecurrenceWeeklyDay_Mask, int? RecurrenceMonthlyDay_Value, int? RecurrenceMonthlyRelativityDay_Value, string RecurrenceMonthlyRelativityDay_Type,
        string RecurrenceMonthlyRelativityWeek_Type, int? RecurrenceMonthlyRelativityWeekDay_Value, string ReleaseFilter_ReleaseType_Code,
        int? ReleaseFilter_Workflow_Id, string Active_Indicator)
        => new(Schedule_Id, Schedule_Name, Application_Id, StartTime_Minutes, EndTime_Minutes, DailyInterval_Minutes, Recurrence_Type, RecurrenceFrequency_Value,
            RecurrenceWeeklyDay_Mask, RecurrenceMonthlyDay_Value, RecurrenceMonthlyRelativityDay_Value, RecurrenceMonthlyRelativityDay_Type,
            RecurrenceMonthlyRelativityWeek_Type, RecurrenceMonthlyRelativityWeekDay_Value, ReleaseFilter_ReleaseType_Code, ReleaseFilter_Workflow_Id, Active_Indicator);

    public static BuildSchedules_CreateOrUpdateURLTriggered BuildSchedules_CreateOrUpdateURLTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id,
        string Url_AllowedIP_CSV, string Url_Username_Text, string Url_Password_Text, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Workflow_Id,
        string Active_Indicator)
        => new(Schedule_Id, Schedule_Name, Application_Id, Url_AllowedIP_CSV, Url_Username_Text, Url_Password_Text, ReleaseFilter_ReleaseType_Code,
            ReleaseFilter_Workflow_Id, Active_Indicator);

    /// <summary>The declarations of the scope for the application (and environment), by name.</summary>
    public static StoredProcedure<Tables.VariableDeclarations> Variables_GetVariableDeclarations(string Scope_Code, int? Application_Id, int? Environment_Id)
        => new("Variables_GetVariableDeclarations", Arg.Code("@Scope_Code", Scope_Code), Arg.Int("@Application_Id", Application_Id),
            Arg.Int("@Environment_Id", Environment_Id), Arg.Text("@PipelineStage_Name", null));

    /// <summary>Sets the workflow whose releases the schedule builds (null: any).</summary>
    internal static StoredProcedure BuildSchedules_SetReleaseFilterWorkflow(int? BuildSchedule_Id, int? Workflow_Id)
        => new("BuildSchedules_SetReleaseFilterWorkflow", Arg.Int("@BuildSchedule_Id", BuildSchedule_Id), Arg.Int("@Workflow_Id", Workflow_Id));
}
