using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Saves a URL-triggered schedule through <see cref="DB.BuildSchedules_CreateOrUpdateURLTriggered"/>, then
/// the workflow it filters releases by; the older call has no pipeline, release or importer arguments.
/// </summary>
public sealed class BuildSchedules_CreateOrUpdateURLTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id,
    string Url_AllowedIP_CSV, string Url_Username_Text, string Url_Password_Text, string ReleaseFilter_ReleaseType_Code, int? ReleaseFilter_Workflow_Id,
    string Active_Indicator)
{
    /// <summary>Returns the schedule's id.</summary>
    public int? Execute()
    {
        var scheduleId = DB.BuildSchedules_CreateOrUpdateURLTriggered(Schedule_Id, Schedule_Name, Application_Id, Url_AllowedIP_CSV, Url_Username_Text,
            Url_Password_Text, ReleaseFilter_ReleaseType_Code, null, null, null, (bool?)YNIndicator.TryParse(Active_Indicator));
        StoredProcs.BuildSchedules_SetReleaseFilterWorkflow(scheduleId, ReleaseFilter_Workflow_Id).Execute();
        return scheduleId;
    }
}
