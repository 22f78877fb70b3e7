namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs PromotionRequirements_GetPromotionRequirement by name: the requirement of a workflow step at its
/// sequence, or null when there is none.
/// </summary>
public sealed class PromotionRequirements_GetPromotionRequirement(int? Workflow_Id, int? Environment_Id, int? PromotionRequirement_Sequence)
    : StoredProcedure("PromotionRequirements_GetPromotionRequirement", Arg.Int("@Workflow_Id", Workflow_Id), Arg.Int("@Environment_Id", Environment_Id),
        Arg.Int("@PromotionRequirement_Sequence", PromotionRequirement_Sequence))
{
    public new Tables.PromotionRequirements_Extended Execute() => this.Read<Tables.PromotionRequirements_Extended>().FirstOrDefault();
}
