using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the "My Tasks" page and of the older promotion requirements.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>Completes the manual action as done by the user, when it is assigned to the user or to one of the groups.</summary>
    public static StoredProcedure Executions_CompleteManualAction(int? ManualAction_Id, string CompletedBy_User_Name, string GroupNames_Csv)
        => new("Executions_CompleteManualAction", Arg.Int("@ManualAction_Id", ManualAction_Id), Arg.Text("@CompletedBy_User_Name", CompletedBy_User_Name),
            Arg.Text("@GroupNames_Csv", GroupNames_Csv));

    public static PromotionRequirements_GetPromotionRequirement PromotionRequirements_GetPromotionRequirement(int? Workflow_Id, int? Environment_Id, int? PromotionRequirement_Sequence)
        => new(Workflow_Id, Environment_Id, PromotionRequirement_Sequence);

    public static StoredProcedure<Tables.PromotionRequirementStatuses> PromotionRequirements_GetPromotionRequirementStatus(int? Application_Id, string Release_Number, string Build_Number,
        int? Environment_Id, int? PromotionRequirement_Sequence)
        => new("PromotionRequirements_GetPromotionRequirementStatus", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number),
            Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@PromotionRequirement_Sequence", PromotionRequirement_Sequence));

    /// <summary>Saves where a requirement stands for the build and environment: its status code, its text and its state as XML.</summary>
    public static StoredProcedure PromotionRequirements_SetPromotionRequirementStatus(int? Application_Id, string Release_Number, string Build_Number,
        int? Environment_Id, int? PromotionRequirement_Sequence, string PromotionRequirementStatus_Code, string PromotionRequirementStatus_Text,
        string PromotionRequirementState_Configuration)
        => new("PromotionRequirements_SetPromotionRequirementStatus", Arg.Int("@Application_Id", Application_Id), Arg.Text("@Release_Number", Release_Number),
            Arg.Text("@Build_Number", Build_Number), Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@PromotionRequirement_Sequence", PromotionRequirement_Sequence),
            Arg.Code("@PromotionRequirementStatus_Code", PromotionRequirementStatus_Code), Arg.Text("@PromotionRequirementStatus_Text", PromotionRequirementStatus_Text),
            Arg.Text("@PromotionRequirementState_Configuration", PromotionRequirementState_Configuration));
}
