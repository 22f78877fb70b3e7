using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the workflow pages' promotion requirement editor.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>Creates a requirement of the workflow step (with no sequence, after the others) or updates the one at the sequence.</summary>
    public static StoredProcedure PromotionRequirements_CreateOrUpdatePromotionRequirement(int? Workflow_Id, int? Environment_Id, int? PromotionRequirement_Sequence,
        string PromotionRequirement_Name, string PromotionRequirement_Description, string PromotionRequirement_Configuration)
        => new("PromotionRequirements_CreateOrUpdatePromotionRequirement", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id),
            Arg.Int("@PromotionRequirement_Sequence", PromotionRequirement_Sequence), Arg.Text("@PromotionRequirement_Name", PromotionRequirement_Name),
            Arg.Text("@PromotionRequirement_Description", PromotionRequirement_Description), Arg.Text("@PromotionRequirement_Configuration", PromotionRequirement_Configuration));

    /// <summary>Creates (with no requirement id) or updates an extension-based requirement; the new id comes back in Requirement_Id.</summary>
    public static ScalarProcedure<int?> Promotions_CreateOrUpdateExtensionRequirement(int? Environment_Id, int? Workflow_Id, string Requirement_Description,
        string RequirementType_Name, string Requirement_Configuration, int? Requirement_Id)
        => new("Promotions_CreateOrUpdateExtensionRequirement", "@Requirement_Id", Arg.Int("@Environment_Id", Environment_Id), Arg.Int("@Workflow_Id", Workflow_Id),
            Arg.Text("@Requirement_Description", Requirement_Description), Arg.Text("@RequirementType_Name", RequirementType_Name),
            Arg.Text("@Requirement_Configuration", Requirement_Configuration), Arg.Int("@Requirement_Id", Requirement_Id, System.Data.ParameterDirection.InputOutput));
}
