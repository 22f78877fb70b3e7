using Privobex.Data;
using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older way of calling procedures: each method returns a command object that runs the
/// procedure when executed, through the same <see cref="DB"/> wrapper the rest of the program uses
/// (some under the procedure's current name), or, for a procedure DB does not wrap, by name through
/// <see cref="DB.Context"/> with the same parameter names.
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
    public static Releases_GetReleases Releases_GetReleases(int? Application_Id, string? ReleaseStatus_Name = null, string? Pipeline_Name = null, int? Release_Count = null) => new(Application_Id, ReleaseStatus_Name, Pipeline_Name, Release_Count);
    public static Applications_GetApplication Applications_GetApplication(int? Application_Id = null, string Application_Name = null) => new(Application_Id, Application_Name);
    public static Environments_GetEnvironments Environments_GetEnvironments() => new();
    public static Releases_GetRelease Releases_GetRelease(int? Application_Id, string? Release_Number) => new(Application_Id, Release_Number);
    public static Builds_GetBuild Builds_GetBuild(int? Application_Id, string Release_Number, string Build_Number) => new(Application_Id, Release_Number, Build_Number);
    public static Environments_GetEnvironment Environments_GetEnvironment(int? Environment_Id) => new(Environment_Id);
    public static ConfigurationFiles_GetConfigurationFile ConfigurationFiles_GetConfigurationFile(int? ConfigurationFile_Id, YNIndicator? IncludeInactiveInstances_Indicator = null) => new(ConfigurationFile_Id, IncludeInactiveInstances_Indicator);
    public static Applications_GetApplications Applications_GetApplications(int? Application_Count, YNIndicator? IncludeInactive_Indicator = null) => new(Application_Count, IncludeInactive_Indicator);
    public static Builds_GetBuilds Builds_GetBuilds(int? Application_Id, string Release_Number = null, string BuildStatus_Name = null, int? Build_Count = null) => new(Application_Id, Release_Number, BuildStatus_Name, Build_Count);
    public static DatabaseChangeScripts_GetChangeScripts DatabaseChangeScripts_GetChangeScripts(int? Application_Id, string Release_Number = null, YNIndicator? IncludeInactive_Indicator = null, int? DatabaseChangeScript_Count = null) => new(Application_Id, Release_Number, IncludeInactive_Indicator, DatabaseChangeScript_Count);
    public static ConfigurationFiles_GetConfigurationFileVersion ConfigurationFiles_GetConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name = null, int? Version_Number = null) => new(ConfigurationFile_Id, Instance_Name, Version_Number);
    /// <summary>The older form: with no version number, the instance's version as of the version the release uses (the latest when the release names none).</summary>
    public static ConfigurationFiles_GetConfigurationFileVersion ConfigurationFiles_GetConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, string Release_Number)
        => new(ConfigurationFile_Id, Instance_Name, Version_Number ?? (Release_Number == null ? null : new ConfigurationFiles_GetConfigurationFileVersionsOfApplication(ConfigurationFile_Id, null, null, Release_Number, null, 1).Execute().FirstOrDefault()?.Version_Number));
    public static ApplicationGroups_GetApplicationGroups ApplicationGroups_GetApplicationGroups() => new();
    public static DatabaseChangeScripts_GetChangeScript DatabaseChangeScripts_GetChangeScript(int? Script_Id) => new(Script_Id);
    public static Builds_RejectBuild Builds_RejectBuild(int? Build_Id, string Rejection_Notes = null) => new(Build_Id, Rejection_Notes);
    public static Security_GetRoles Security_GetRoles(int? Role_Id = default) => new(Role_Id);
    public static Releases_CreateOrUpdateRelease Releases_CreateOrUpdateRelease(int? Application_Id, string? Release_Number, string? Pipeline_Name, string? Release_Name) => new(Application_Id, Release_Number, Pipeline_Name, Release_Name);
    public static Executions_CancelExecution Executions_CancelExecution(int? Execution_Id) => new(Execution_Id);
    public static Environments_GetEnvironmentsAndServers Environments_GetEnvironmentsAndServers(YNIndicator? IncludeInactive_Servers_Indicator) => new(IncludeInactive_Servers_Indicator);
    public static ConfigurationFiles_GetConfigurationFiles ConfigurationFiles_GetConfigurationFiles(int? Application_Id = null, YNIndicator? IncludeInactive_Indicator = null, YNIndicator? IncludeInstances_Indicator = null, YNIndicator? IncludeVersions_Indicator = null) => new(Application_Id, IncludeInactive_Indicator, IncludeInstances_Indicator, IncludeVersions_Indicator);
    public static ConfigurationFiles_GetConfigurationFileVersions ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, string Instance_Name = null) => new(ConfigurationFile_Id, Instance_Name);
    public static ConfigurationFiles_GetConfigurationFileDeployments ConfigurationFiles_GetConfigurationFileDeployments(int? Application_Id, int? ConfigurationFile_Id = null, string Instance_Name = null, int? Server_Id = null, int? File_Count = null) => new(Application_Id, ConfigurationFile_Id, Instance_Name, Server_Id, File_Count);
    public static ConfigurationFiles_CreateConfigurationFileInstance ConfigurationFiles_CreateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code) => new(ConfigurationFile_Id, Instance_Name, Environment_Id, Template_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
    public static Builds_CompletePromotion Builds_CompletePromotion(int? Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text) => new(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text);
    public static Security_AddPrivilege Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? ApplicationGroup_Id, int? Application_Id, int? Environment_Id, string PrivilegeType_Code) => new(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, ApplicationGroup_Id, Application_Id, Environment_Id, PrivilegeType_Code);
    public static Releases_GetReleaseNotes Releases_GetReleaseNotes(int? Release_Id, int? Build_Id = null) => new(Release_Id, Build_Id);
    public static Promotions_GetApprovalsReceived Promotions_GetApprovalsReceived(int? Build_Id, string PipelineStage_Name, int? Approval_Id = null) => new(Build_Id, PipelineStage_Name, Approval_Id);
    public static LogMessages_DeleteMessages LogMessages_DeleteMessages(int? LogMessage_Id = null, string Category_Name = null) => new(LogMessage_Id, Category_Name);
    public static Executions_GetLogEntries Executions_GetLogEntries(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator) => new(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator);
    public static EventListeners_DeleteEventListener EventListeners_DeleteEventListener(int? EventListener_Id) => new(EventListener_Id);
    public static ConfigurationFiles_UpdateConfigurationFileInstance ConfigurationFiles_UpdateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code) => new(ConfigurationFile_Id, Instance_Name, Environment_Id, Active_Indicator, Template_Instance_Name, TransformType_Code, EditorType_Code);
    public static Builds_PromoteBuild Builds_PromoteBuild(int? Build_Id, string Comments_Text, YNIndicator? ForcePromotion_Indicator, string PromoteTo_PipelineStage_Name, YNIndicator? SetFurthestStage_Indicator = null, int? Promotion_Id = null) => new(Build_Id, Comments_Text, ForcePromotion_Indicator, PromoteTo_PipelineStage_Name, SetFurthestStage_Indicator, Promotion_Id);
    public static Builds_GetPromotion Builds_GetPromotion(int? Promotion_Id) => new(Promotion_Id);
    public static BuildTestResults_GetTestResults BuildTestResults_GetTestResults(int? Execution_Id, string Group_Name = null) => new(Execution_Id, Group_Name);
    public static Applications_ReactivateApplication Applications_ReactivateApplication(int? Application_Id) => new(Application_Id);
    public static UserConfiguration_SetValue UserConfiguration_SetValue(string User_Name, string Key_Name, string Value_Text = default) => new(User_Name, Key_Name, Value_Text);
    public static Security_RemovePrivilege Security_RemovePrivilege(int? Privilege_Id) => new(Privilege_Id);
    public static Security_GetPrivileges Security_GetPrivileges(string PrincipalType_Code = default) => new(PrincipalType_Code);
    public static Security_DeleteRole Security_DeleteRole(int? Role_Id) => new(Role_Id);
    public static Security_CreateOrUpdateRole Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv) => new(Role_Id, Role_Name, Role_Description, Tasks_Csv);
    public static Releases_UnCancelRelease Releases_UnCancelRelease(int? Application_Id, string? Release_Number) => new(Application_Id, Release_Number);
    public static Releases_DeleteReleaseNote Releases_DeleteReleaseNote(int? Release_Id, int? ReleaseNote_Sequence) => new(Release_Id, ReleaseNote_Sequence);
    public static Releases_CreateOrUpdateReleaseNote Releases_CreateOrUpdateReleaseNote(int? Release_Id, string? Notes_Text, int? Build_Id = null, int? ReleaseNote_Sequence = null) => new(Release_Id, Notes_Text, Build_Id, ReleaseNote_Sequence);
    public static Releases_CancelRelease Releases_CancelRelease(int? Application_Id, string? Release_Number, string? CancelledReason_Text) => new(Application_Id, Release_Number, CancelledReason_Text);
    public static LogMessages_GetMessages LogMessages_GetMessages(int? Row_Count, int? Message_Level = null, string Category_Name = null, int? Application_Id = null, int? EventListener_Id = null, int? Server_Id = null) => new(Row_Count, Message_Level, Category_Name, Application_Id, EventListener_Id, Server_Id);
    public static LogMessages_GetMessage LogMessages_GetMessage(int? LogMessage_Id) => new(LogMessage_Id);
    public static Issues_ReopenIssue Issues_ReopenIssue(int? Application_Id, int? Issue_Id) => new(Application_Id, Issue_Id);
    public static Issues_GetIssues Issues_GetIssues(int? Application_Id = null, int? Release_Id = null) => new(Application_Id, Release_Id);
    public static Issues_GetIssue Issues_GetIssue(int? Application_Id, int? Issue_Id) => new(Application_Id, Issue_Id);
    public static Issues_CloseIssue Issues_CloseIssue(int? Application_Id, int? Issue_Id) => new(Application_Id, Issue_Id);
    public static Executions_GetPartialExecutionLog Executions_GetPartialExecutionLog(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator, int? Max_LogEntry_Count = default(int?)) => new(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator, Max_LogEntry_Count);
    public static Executions_GetExecutionLogScopes Executions_GetExecutionLogScopes(int? Execution_Id) => new(Execution_Id);
    public static Environments_DeleteEnvironment Environments_DeleteEnvironment(int? Environment_Id) => new(Environment_Id);
    public static Environments_CreateOrUpdateEnvironment Environments_CreateOrUpdateEnvironment(string Environment_Name = null, string ServerIds_Csv = null, int? Parent_Environment_Id = null, int? Display_Sequence = null, int? Environment_Id = null) => new(Environment_Name, ServerIds_Csv, Parent_Environment_Id, Display_Sequence, Environment_Id);
    public static DatabaseChangeScripts_DeleteChangeScript DatabaseChangeScripts_DeleteChangeScript(int? Script_Id) => new(Script_Id);
    public static ConfigurationFiles_UpdateConfigurationFile ConfigurationFiles_UpdateConfigurationFile(int? ConfigurationFile_Id, YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null) => new(ConfigurationFile_Id, Active_Indicator, ConfigurationFile_Name, FilePath_Text, Description_Text, ConfigType_Code, VariableReplacement_Code);
    public static ConfigurationFiles_DeployConfigurationFile ConfigurationFiles_DeployConfigurationFile(int? Execution_Id, int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, int? Server_Id, string DeployedTo_Path, string DeployedBy_User_Name, int? ConfigurationFileDeployment_Id = null) => new(Execution_Id, ConfigurationFile_Id, Instance_Name, Version_Number, Server_Id, DeployedTo_Path, DeployedBy_User_Name, ConfigurationFileDeployment_Id);
    public static ConfigurationFiles_CreateConfigurationFileVersions ConfigurationFiles_CreateConfigurationFileVersions(int? ConfigurationFile_Id, string ConfigurationFiles_Xml, string ReleaseNumbers_Csv) => new(ConfigurationFile_Id, ConfigurationFiles_Xml, ReleaseNumbers_Csv);
    public static ConfigurationFiles_CreateConfigurationFile ConfigurationFiles_CreateConfigurationFile(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null, int? ConfigurationFile_Id = null) => new(Application_Id, FilePath_Text, ConfigurationFile_Name, Description_Text, ConfigType_Code, VariableReplacement_Code, ConfigurationFile_Id);
    public static Builds_InitiateBuildExecution Builds_InitiateBuildExecution(int? Promotion_Id, string Plan_Name, DateTime? Start_Date, string Environment_Name, int? PipelineStageTarget_Index, int? PipelineStageDeploymentExecution_Id, int? Execution_Id = null) => new(Promotion_Id, Plan_Name, Start_Date, Environment_Name, PipelineStageTarget_Index, PipelineStageDeploymentExecution_Id, Execution_Id);
    public static Builds_GetPromotions Builds_GetPromotions(int? Build_Id) => new(Build_Id);
    public static BuildTestResults_GetTestLog BuildTestResults_GetTestLog(int? Execution_Id, string Group_Name, int? Test_Sequence) => new(Execution_Id, Group_Name, Test_Sequence);
    public static Artifacts_GetArtifacts Artifacts_GetArtifacts(int? Application_Id = null, string Release_Number = null, string Build_Number = null, int? Artifact_Count = null) => new(Application_Id, Release_Number, Build_Number, Artifact_Count);
    public static Applications_PurgeApplicationData Applications_PurgeApplicationData(int? Application_Id) => new(Application_Id);
    public static Applications_CreateApplication Applications_CreateApplication(string Application_Name, string ReleaseNumber_Scheme_Name = null, string BuildNumber_Scheme_Name = null, int? ApplicationGroup_Id = null, string CreatedBy_User_Name = null, System.DateTime? CreatedOn_Date = null, string ModifiedBy_User_Name = null, System.DateTime? ModifiedOn_Date = null, string Application_Description = null, string ApplicationConfiguration_Xml = null, string Raft_Name = null, int? Application_Id = null) => new(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id);
    public static ApplicationGroups_DeleteApplicationGroup ApplicationGroups_DeleteApplicationGroup(int? ApplicationGroup_Id) => new(ApplicationGroup_Id);
    public static ApplicationGroups_CreateOrUpdateApplicationGroup ApplicationGroups_CreateOrUpdateApplicationGroup(int? ApplicationGroup_Id, string ApplicationGroup_Name, string ApplicationGroup_Description, int? Parent_ApplicationGroup_Id = null) => new(ApplicationGroup_Id, ApplicationGroup_Name, ApplicationGroup_Description, Parent_ApplicationGroup_Id);
    public static StoredProcedure<Tables.Workflows_Extended> Workflows_GetWorkflows(int? Application_Id, string IncludeGlobal_Indicator, string IncludeInactive_Indicator = null)
        => new("Workflows_GetWorkflows", Arg.Int("@Application_Id", Application_Id), Arg.YN("@IncludeGlobal_Indicator", IncludeGlobal_Indicator), Arg.YN("@IncludeInactive_Indicator", IncludeInactive_Indicator));
    public static Workflows_GetWorkflow Workflows_GetWorkflow(int? Workflow_Id) => new(Workflow_Id);
    public static StoredProcedure Workflows_DeleteWorkflow(int? Workflow_Id) => new("Workflows_DeleteWorkflow", Arg.Int("@Workflow_Id", Workflow_Id));
    public static Plans_GetDeploymentPlans Plans_GetDeploymentPlans(string IncludeGlobal_Indicator) => new(IncludeGlobal_Indicator);
    public static StoredProcedure Plans_SetOtterScript(int? DeploymentPlan_Id, byte[] OtterScript_Bytes)
        => new("Plans_SetOtterScript", Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id), Arg.Bytes("@OtterScript_Bytes", OtterScript_Bytes));
    public static StoredProcedure Plans_DeletePlanActionGroup(int? PlanActionGroup_Id) => new("Plans_DeletePlanActionGroup", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id));
    public static StoredProcedure LicenseKeys_AddLicenseKey(string LicenseKey_Text) => new("LicenseKeys_AddLicenseKey", Arg.Text("@LicenseKey_Text", LicenseKey_Text));
    public static StoredProcedure LicenseKeys_ActivateLicenseKey(string LicenseKey_Text, string ActivationCode_Text)
        => new("LicenseKeys_ActivateLicenseKey", Arg.Text("@LicenseKey_Text", LicenseKey_Text), Arg.Text("@ActivationCode_Text", ActivationCode_Text));
    public static StoredProcedure LicenseKeys_DeleteLicenseKey(string LicenseKey_Text) => new("LicenseKeys_DeleteLicenseKey", Arg.Text("@LicenseKey_Text", LicenseKey_Text));
    public static StoredProcedure Applications_PurgeDeployableData(int? Deployable_Id) => new("Applications_PurgeDeployableData", Arg.Int("@Deployable_Id", Deployable_Id));
    public static StoredProcedure<Tables.DeployablesImported_Extended> Applications_GetImportedDeployables(int? Application_Id) => new("Applications_GetImportedDeployables", Arg.Int("@Application_Id", Application_Id));
    public static StoredProcedure BuildSchedules_DeleteBuildSchedule(int? BuildSchedule_Id) => new("BuildSchedules_DeleteBuildSchedule", Arg.Int("@BuildSchedule_Id", BuildSchedule_Id));
    public static StoredProcedure ChangeControls_DeleteChangeControl(int? ChangeControl_Id) => new("ChangeControls_DeleteChangeControl", Arg.Int("@ChangeControl_Id", ChangeControl_Id));
    public static StoredProcedure ConfigurationFiles_ReactivateConfigurationFile(int? ConfigurationFile_Id) => new("ConfigurationFiles_ReactivateConfigurationFile", Arg.Int("@ConfigurationFile_Id", ConfigurationFile_Id));
    public static StoredProcedure Environments_UndeleteEnvironment(int? Environment_Id) => new("Environments_UndeleteEnvironment", Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure Providers_DeleteProvider(int? Provider_Id) => new("Providers_DeleteProvider", Arg.Int("@Provider_Id", Provider_Id));
    public static StoredProcedure Notifiers_DeleteNotifier(int? Notifier_Id) => new("Notifiers_DeleteNotifier", Arg.Int("@Notifier_Id", Notifier_Id));
    public static StoredProcedure BuildOutputs_GetOutputs(int? Execution_Id) => new("BuildOutputs_GetOutputs", Arg.Int("@Execution_Id", Execution_Id));
    public static StoredProcedure BuildTestResults_GetTestGroupResults(int? Execution_Id) => new("BuildTestResults_GetTestGroupResults", Arg.Int("@Execution_Id", Execution_Id));
    public static StoredProcedure Plans_GetActionsInProgress(int? Application_Id, string Release_Number, string Build_Number)
        => new("Plans_GetActionsInProgress", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number));
    public static StoredProcedure<Tables.BuildExecutions_Extended> Builds_GetExecutions(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, int? Execution_Count)
        => new("Builds_GetExecutions", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Execution_Count", Execution_Count));
    public static StoredProcedure Builds_GetPromotionApprovals(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id)
        => new("Builds_GetPromotionApprovals", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure Builds_GetPromotionRequiredApprovals(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id)
        => new("Builds_GetPromotionRequiredApprovals", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id));

    public static Environments_GetServers Environments_GetServers(string IncludeInactive_Indicator = null) => new(IncludeInactive_Indicator);
    public static Environments_GetServer Environments_GetServer(int? Server_Id) => new(Server_Id);
    public static Environments_DeleteServer Environments_DeleteServer(int? Server_Id) => new(Server_Id);
    public static UserConfiguration_GetValue UserConfiguration_GetValue(string User_Name, string Key_Name, string Value_Text) => new(User_Name, Key_Name, Value_Text);
    public static Workflows_GetWorkflowStep Workflows_GetWorkflowStep(int? Workflow_Id, int? Environment_Id) => new(Workflow_Id, Environment_Id);
    public static Workflows_GetGlobalWorkflows Workflows_GetGlobalWorkflows(string IncludeInactive_Indicator) => new(IncludeInactive_Indicator);
    public static StoredProcedure Workflows_GetPromotionApprovalRequirements(int? Workflow_Id, int? Environment_Id)
        => new("Workflows_GetPromotionApprovalRequirements", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure Workflows_MakeGlobal(int? Workflow_Id) => new("Workflows_MakeGlobal", Arg.Int("@Workflow_Id", Workflow_Id));
    public static StoredProcedure Workflows_DeleteApplicationWorkflow(int? Application_Id, int? Workflow_Id)
        => new("Workflows_DeleteApplicationWorkflow", Arg.Int("@Application_Id", Application_Id), Arg.Int("@Workflow_Id", Workflow_Id));
    public static StoredProcedure Workflows_AssignGlobalWorkflowToApplication(int? Application_Id, int? Workflow_Id)
        => new("Workflows_AssignGlobalWorkflowToApplication", Arg.Int("@Application_Id", Application_Id), Arg.Int("@Workflow_Id", Workflow_Id));
    public static StoredProcedure Workflows_DeleteStep(int? Workflow_Id, int? Step_Sequence) => new("Workflows_DeleteStep", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Step_Sequence", Step_Sequence));
    public static StoredProcedure Workflows_MoveWorkflowStep(int? Workflow_Id, int? Step_Sequence, int? New_Step_Sequence)
        => new("Workflows_MoveWorkflowStep", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Step_Sequence", Step_Sequence), Arg.Int("@New_Step_Sequence", New_Step_Sequence));
    public static StoredProcedure Workflows_SetBuildStep(int? Workflow_Id, int? Build_DeploymentPlan_Id, string BuildImporterTemplate_Configuration)
        => new("Workflows_SetBuildStep", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Build_DeploymentPlan_Id", Build_DeploymentPlan_Id), Arg.Text("@BuildImporterTemplate_Configuration", BuildImporterTemplate_Configuration));
    public static StoredProcedure Applications_AddImportedDeployable(int? Deployable_Id, int? Application_Id)
        => new("Applications_AddImportedDeployable", Arg.Int("@Deployable_Id", Deployable_Id), Arg.Int("@Application_Id", Application_Id));
    public static StoredProcedure Environments_AddOrRemoveServer(int? Server_Id, int? Environment_Id, string AddRemove_Indicator)
        => new("Environments_AddOrRemoveServer", Arg.Int("@Server_Id", Server_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.YN("@AddRemove_Indicator", AddRemove_Indicator));
    public static StoredProcedure Environments_UpdateServerGroupServers(int? ServerGroup_Id, string ServerIds_Csv)
        => new("Environments_UpdateServerGroupServers", Arg.Int("@ServerGroup_Id", ServerGroup_Id), Arg.Text("@ServerIds_Csv", ServerIds_Csv));
    public static Environments_UpdateServerStatus Environments_UpdateServerStatus(int? Server_Id, string ServerStatus_Code) => new(Server_Id, ServerStatus_Code);
    public static StoredProcedure Plans_ResequenceAction(int? PlanActionGroup_Id, int? Action_Sequence, int? New_Action_Sequence)
        => new("Plans_ResequenceAction", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.Int("@Action_Sequence", Action_Sequence), Arg.Int("@New_Action_Sequence", New_Action_Sequence));
    public static StoredProcedure Plans_ChangeActionGroupEnvironment(int? PlanActionGroup_Id, int? Environment_Id)
        => new("Plans_ChangeActionGroupEnvironment", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure PromotionRequirements_DeletePromotionRequirement(int? Workflow_Id, int? Environment_Id, int? PromotionRequirement_Sequence)
        => new("PromotionRequirements_DeletePromotionRequirement", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@PromotionRequirement_Sequence", PromotionRequirement_Sequence));
    public static StoredProcedure Promotions_DeleteRequirement(int? Requirement_Id) => new("Promotions_DeleteRequirement", Arg.Int("@Requirement_Id", Requirement_Id));
    public static StoredProcedure<Tables.BuildPromotionRequirements_Extended> Promotions_GetRequirements(int? Environment_Id, int? Workflow_Id)
        => new("Promotions_GetRequirements", Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Workflow_Id", Workflow_Id));
    public static StoredProcedure Variables_DeleteVariableDeclaration(int? VariableDeclaration_Id) => new("Variables_DeleteVariableDeclaration", Arg.Int("@VariableDeclaration_Id", VariableDeclaration_Id));
    public static StoredProcedure Variables_DeleteVariableDefinition(int? VariableDefinition_Id) => new("Variables_DeleteVariableDefinition", Arg.Int("@VariableDefinition_Id", VariableDefinition_Id));
    public static StoredProcedure Releases_GetRequiredPromotions(int? Application_Id, string Release_Number)
        => new("Releases_GetRequiredPromotions", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number));
    public static StoredProcedure ConfigurationFiles_GetConfigurationFileVersionsByRelease(int? ConfigurationFile_Id, int? Application_Id, string Release_Number, string Instance_Name)
        => new("ConfigurationFiles_GetConfigurationFileVersionsByRelease", Arg.Int("@ConfigurationFile_Id", ConfigurationFile_Id), Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Instance_Name", Instance_Name));
    public static StoredProcedure Executions_GetManualActionsInProgressForUser(string User_Name, string GroupNames_Csv)
        => new("Executions_GetManualActionsInProgressForUser", Arg.Text("@User_Name", User_Name), Arg.Text("@GroupNames_Csv", GroupNames_Csv));
    public static StoredProcedure Dashboards_GetGadget(int? Gadget_Id) => new("Dashboards_GetGadget", Arg.Int("@Gadget_Id", Gadget_Id));
    public static StoredProcedure<Tables.DatabaseChangeScriptProviders_Extended> DatabaseChangeScripts_GetDatabaseProviders(int? Application_Id, int? Environment_Id = null)
        => new("DatabaseChangeScripts_GetDatabaseProviders", Arg.Int("@Application_Id", Application_Id), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure<Tables.ActionGroupActions_Extended> Plans_GetAction(int? Plan_Id, int? Action_Sequence)
        => new("Plans_GetAction", Arg.Int("@Plan_Id", Plan_Id), Arg.Int("@Action_Sequence", Action_Sequence));
    public static StoredProcedure<Tables.Plans_InApplications> Plans_GetPlansInApplications(int? Application_Id, int? Environment_Id, int? Deployable_Id)
        => new("Plans_GetPlansInApplications", Arg.Int("@Application_Id", Application_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Deployable_Id", Deployable_Id));
    public static Events_GetEventOccurence Events_GetEventOccurence(int? EventOccurence_Id) => new(EventOccurence_Id);
    public static Events_GetEventOccurences Events_GetEventOccurences(int? Application_Id, int? Event_Count) => new(Application_Id, Event_Count);
    public static Security_GetRole Security_GetRole(int? Role_Id) => new(Role_Id);
    public static StoredProcedure Workflows_CreateOrUpdateWorkflowStep(int? Workflow_Id, int? Environment_Id, int? DeploymentPlan_Id = null, string AutoPromote_Indicator = null, int? Step_Sequence = null)
        => new("Workflows_CreateOrUpdateWorkflowStep", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id), Arg.YN("@AutoPromote_Indicator", AutoPromote_Indicator), Arg.Int("@Step_Sequence", Step_Sequence));
    public static StoredProcedure Workflows_MoveApproval(int? Workflow_Id, int? Environment_Id, int? Approval_Sequence, string Direction_Code)
        => new("Workflows_MoveApproval", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Approval_Sequence", Approval_Sequence), Arg.Code("@Direction_Code", Direction_Code));
    public static StoredProcedure Environments_ResequenceEnvironment(int? Environment_Id, int? Swapped_Environment_Id)
        => new("Environments_ResequenceEnvironment", Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Swapped_Environment_Id", Swapped_Environment_Id));
    public static StoredProcedure Plans_DeleteAction(int? PlanActionGroup_Id, int? Action_Sequence)
        => new("Plans_DeleteAction", Arg.Int("@PlanActionGroup_Id", PlanActionGroup_Id), Arg.Int("@Action_Sequence", Action_Sequence));
    public static StoredProcedure<Tables.PromotionRequirements_Extended> PromotionRequirements_GetPromotionRequirements(int? Workflow_Id, int? Environment_Id)
        => new("PromotionRequirements_GetPromotionRequirements", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id));
    public static Builds_GetExecution Builds_GetExecution(int? Execution_Id) => new(Execution_Id);
    public static DatabaseChangeScripts_GetDatabaseChangeScriptExecution DatabaseChangeScripts_GetDatabaseChangeScriptExecution(int? ScriptExecution_Id) => new(ScriptExecution_Id);
    public static Plans_GetPlanActionGroup Plans_GetPlanActionGroup(int? PlanActionGroup_Id) => new(PlanActionGroup_Id);
    public static StoredProcedure Plans_ResequenceActionGroup(int? actionGroupId, int? newSequence)
        => new("Plans_ResequenceActionGroup", Arg.Int("@PlanActionGroup_Id", actionGroupId), Arg.Int("@PlanActionGroup_Sequence", newSequence));
    public static Notifiers_GetNotifier Notifiers_GetNotifier(int? Notifier_Id) => new(Notifier_Id);
    public static StoredProcedure<Tables.Notifiers> Notifiers_GetNotifiers(string Owner_User_Name) => new("Notifiers_GetNotifiers", Arg.Text("@Owner_User_Name", Owner_User_Name));
    public static StoredProcedure<Tables.VariableDeclarations> Variables_GetVariableDeclaration(int? VariableDeclaration_Id)
        => new("Variables_GetVariableDeclaration", Arg.Int("@VariableDeclaration_Id", VariableDeclaration_Id));
    public static StoredProcedure<Tables.DatabaseChangeScriptExecutions_Extended> DatabaseChangeScripts_GetDatabaseChangeScriptExecutions(int? Script_Id, int? Application_Id, string IncludeInactive_Indicator, string Release_Number, string ExecutionStatus_Code, int? Execution_Count, int? Environment_Id)
        => new("DatabaseChangeScripts_GetDatabaseChangeScriptExecutions", Arg.Int("@Script_Id", Script_Id), Arg.Int("@Application_Id", Application_Id), Arg.YN("@IncludeInactive_Indicator", IncludeInactive_Indicator),
            Arg.Text("@Release_Number", Release_Number), Arg.Code("@ExecutionStatus_Code", ExecutionStatus_Code), Arg.Int("@Execution_Count", Execution_Count), Arg.Int("@Environment_Id", Environment_Id));
    public static StoredProcedure Builds_GetPromotionRequiredApprovalsByUser(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, string User_Name, string GroupNames_Text)
        => new("Builds_GetPromotionRequiredApprovalsByUser", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id),
            Arg.Text("@User_Name", User_Name), Arg.Text("@GroupNames_Text", GroupNames_Text));
    public static StoredProcedure Builds_AddApproval(int? Application_Id, string Release_Number, string Build_Number, int? Environment_Id, int? Approval_Sequence, string User_Name, string GroupNames_Text, string comments = null)
        => new("Builds_AddApproval", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number), Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id),
            Arg.Int("@Approval_Sequence", Approval_Sequence), Arg.Text("@User_Name", User_Name), Arg.Text("@GroupNames_Text", GroupNames_Text), Arg.Text("@Comments_Text", comments));
    public static StoredProcedure BuildSchedules_SetVariableDefinition(int? BuildSchedule_Id, int? VariableDeclaration_Id, string Value_Text)
        => new("BuildSchedules_SetVariableDefinition", Arg.Int("@BuildSchedule_Id", BuildSchedule_Id), Arg.Int("@VariableDeclaration_Id", VariableDeclaration_Id), Arg.Text("@Value_Text", Value_Text));
    public static ScalarProcedure<int?> Plans_CreateOrUpdateDeploymentPlan(int? DeploymentPlan_Id, string DeploymentPlan_Name, byte[] OtterScript_Bytes)
        => new("Plans_CreateOrUpdateDeploymentPlan", "@DeploymentPlan_Id", Arg.Int("@DeploymentPlan_Id", DeploymentPlan_Id, System.Data.ParameterDirection.InputOutput), Arg.Text("@DeploymentPlan_Name", DeploymentPlan_Name), Arg.Bytes("@OtterScript_Bytes", OtterScript_Bytes));
}
