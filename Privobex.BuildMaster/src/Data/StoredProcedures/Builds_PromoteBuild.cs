using Privobex.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_PromoteBuild through <see cref="DB.Builds_PromoteBuild"/>.
/// </summary>
public sealed class Builds_PromoteBuild(int? Build_Id, string Comments_Text, YNIndicator? ForcePromotion_Indicator, string PromoteTo_PipelineStage_Name, YNIndicator? SetFurthestStage_Indicator, int? Promotion_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Builds_PromoteBuild(Build_Id, Comments_Text, ForcePromotion_Indicator, PromoteTo_PipelineStage_Name, SetFurthestStage_Indicator, Promotion_Id);
    public void ExecuteNonQuery() => DB.Builds_PromoteBuild(Build_Id, Comments_Text, ForcePromotion_Indicator, PromoteTo_PipelineStage_Name, SetFurthestStage_Indicator, Promotion_Id);
}
