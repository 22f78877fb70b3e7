using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older call of the SCM-triggered build schedule page.
/// </summary>
public static partial class StoredProcs
{
    public static BuildSchedules_CreateOrUpdateSCMTriggered BuildSchedules_CreateOrUpdateSCMTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id,
        string SourceControl_Path_Name, int? SourceControl_Provider_Id, int? SourceControl_QuietPeriod_Minutes, string ReleaseFilter_ReleaseType_Code,
        int? ReleaseFilter_Workflow_Id, string Active_Indicator)
        => new(Schedule_Id, Schedule_Name, Application_Id, SourceControl_Path_Name, SourceControl_Provider_Id, SourceControl_QuietPeriod_Minutes,
            ReleaseFilter_ReleaseType_Code, ReleaseFilter_Workflow_Id, Active_Indicator);
}
