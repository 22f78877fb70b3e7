using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the SCM-triggered build schedule page and the older environment and server overviews.
/// </summary>
public static partial class StoredProcs
{
    public static BuildSchedules_CreateOrUpdateSCMTriggered BuildSchedules_CreateOrUpdateSCMTriggered(int? Schedule_Id, string Schedule_Name, int? Application_Id,
        string SourceControl_Path_Name, int? SourceControl_Provider_Id, int? SourceControl_QuietPeriod_Minutes, string ReleaseFilter_ReleaseType_Code,
        int? ReleaseFilter_Workflow_Id, string Active_Indicator)
        => new(Schedule_Id, Schedule_Name, Application_Id, SourceControl_Path_Name, SourceControl_Provider_Id, SourceControl_QuietPeriod_Minutes,
            ReleaseFilter_ReleaseType_Code, ReleaseFilter_Workflow_Id, Active_Indicator);

    public static Environments_GetEnvironmentsAndServers Environments_GetEnvironmentsAndServers(string IncludeInactive_Environments_Indicator, string IncludeInactive_Servers_Indicator)
        => new(YNIndicator.TryParse(IncludeInactive_Environments_Indicator), YNIndicator.TryParse(IncludeInactive_Servers_Indicator));

    public static Variables_GetVariableDefinitions Variables_GetVariableDefinitions(int? Environment_Id, int? Server_Id, int? ApplicationGroup_Id, int? Application_Id,
        int? Deployable_Id, string Release_Number, string Build_Number, int? Execution_Id)
        => new(Environment_Id, Server_Id, ApplicationGroup_Id, Application_Id, Deployable_Id, Release_Number, Build_Number, Execution_Id);
}
