using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Saves an SCM-triggered schedule through <see cref="DB.BuildSchedules_CreateOrUpdateSCMTriggered"/>, then
/// the workflow it filters releases by; the older call has no pipeline or release arguments.
/// </summary>
public sealed class BuildSchedules_CreateOrUpdateSCMTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id,
    string SourceControl_Path_Name, int? SourceControl_Provider_Id, int? SourceControl_QuietPeriod_Minutes, string ReleaseFilter_ReleaseType_Code,
    int? ReleaseFilter_Workflow_Id, string Active_Indicator)
{
    /// <summary>Returns the schedule's id.</summary>
    public int? Execute()
    {
        var scheduleId = DB.BuildSchedules_CreateOrUpdateSCMTriggered(Schedule_Id, Schedule_Name, Application_Id, SourceControl_Path_Name,
            SourceControl_Provider_Id, SourceControl_QuietPeriod_Minutes, ReleaseFilter_ReleaseType_Code, null, null, YNIndicator.TryParse(Active_Indicator));
        StoredProcs.BuildSchedules_SetReleaseFilterWorkflow(scheduleId, ReleaseFilter_Workflow_Id).Execute();
        return scheduleId;
    }
}
