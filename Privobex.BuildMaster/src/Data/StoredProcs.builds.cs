using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the older build, release and configuration file pages.
/// </summary>
public static partial class StoredProcs
{
    public static Releases_GetReleaseNote Releases_GetReleaseNote(int? Application_Id, string Release_Number, int? ReleaseNote_Sequence) => new(Application_Id, Release_Number, ReleaseNote_Sequence);
    /// <summary>The older form, which lists the versions of every file of the application when the file is null.</summary>
    public static ConfigurationFiles_GetConfigurationFileVersionsOfApplication ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, int? Application_Id, string Instance_Name, string Release_Number, int? Environment_Id, int? Version_Count)
        => new(ConfigurationFile_Id, Application_Id, Instance_Name, Release_Number, Environment_Id, Version_Count);
    /// <summary>The older form, for a build's promotion to an environment: its workflow's requirements there and the approvals received.</summary>
    public static Promotions_GetApprovalsReceivedOfPromotion Promotions_GetApprovalsReceived(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, int? Approval_Id)
        => new(Application_Id, Release_Number, Build_Number, Environment_Id, Approval_Id);
    /// <summary>The older form, by build and environment: the build's promotions to the stages that deploy to the environment.</summary>
    public static Builds_GetPromotionOfEnvironment Builds_GetPromotion(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id)
        => new(Application_Id, Release_Number, Build_Number, Environment_Id);
    /// <summary>The older form, by build and environment: the build's latest promotion there deployed again.</summary>
    public static Builds_InitiateBuildExecutionOfEnvironment Builds_InitiateBuildExecution(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, DateTime? Start_Date,
        string ResumeFromFailedAction_Indicator, string Variables_Xml, int? Execution_Id)
        => new(Application_Id, Release_Number, Build_Number, Environment_Id, Start_Date, ResumeFromFailedAction_Indicator, Variables_Xml, Execution_Id);
    /// <summary>The oldest form, without a build id or importer: the build created and, as the flags say, promoted and deployed.</summary>
    public static Builds_CreateBuild Builds_CreateBuild(int? Application_Id, string Release_Number, string PromoteBuild_Indicator, string StartExecution_Indicator, DateTime? ExecutionStart_Date, string Build_Number,
        string Variables_Xml, int? PromoteTo_Environment_Id, string Promotion_Comments_Text)
        => new(Application_Id, Release_Number, PromoteBuild_Indicator, StartExecution_Indicator, ExecutionStart_Date, Build_Number, Variables_Xml, PromoteTo_Environment_Id, Promotion_Comments_Text, null, null);
    /// <summary>The older form, by application, release and build number.</summary>
    public static Builds_RejectBuild Builds_RejectBuild(int? Application_Id, string Release_Number, string Build_Number, string Rejection_Notes)
        => new(DB.Builds_GetBuild(Application_Id, Release_Number, Build_Number)?.Build_Id, Rejection_Notes);
}
