using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older way of calling procedures: each method returns a command object that runs the
/// procedure when executed, through the same <see cref="DB"/> wrapper the rest of the program uses.
/// </summary>
public static partial class StoredProcs
{
    public static BuildSchedules_GetBuildSchedule BuildSchedules_GetBuildSchedule(int? BuildSchedule_Id) => new(BuildSchedule_Id);
    public static BuildSchedules_SetLastExecutionDate BuildSchedules_SetLastExecutionDate(int? BuildSchedule_Id, DateTime? LastExecution_Date) => new(BuildSchedule_Id, LastExecution_Date);
    public static Builds_CreateBuild Builds_CreateBuild(int? Application_Id, string Release_Number, string PromoteBuild_Indicator, string StartExecution_Indicator, DateTime? ExecutionStart_Date, string Build_Number, string Variables_Xml, int? PromoteTo_Environment_Id, string Promotion_Comments_Text, string BuildImporter_Configuration, int? Build_Id)
        => new(Application_Id, Release_Number, PromoteBuild_Indicator, StartExecution_Indicator, ExecutionStart_Date, Build_Number, Variables_Xml, PromoteTo_Environment_Id, Promotion_Comments_Text, BuildImporter_Configuration, Build_Id);
    public static Features_GetFeatureLevel Features_GetFeatureLevel(string Feature_Code, int? Application_Id, int? Feature_Level) => new(Feature_Code, Application_Id, Feature_Level);
    public static LicenseKeys_GetLicenseKeys LicenseKeys_GetLicenseKeys() => new();
    public static Plans_GetDeploymentPlan Plans_GetDeploymentPlan(int? Plan_Id) => new(Plan_Id);
    public static Releases_GetReleasesSlim Releases_GetReleasesSlim(int? Application_Id, string ReleaseStatus_Name, int? Release_Count) => new(Application_Id, ReleaseStatus_Name, Release_Count);
}
