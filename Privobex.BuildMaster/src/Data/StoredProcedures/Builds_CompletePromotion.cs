namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Builds_CompletePromotion through <see cref="DB.Builds_CompletePromotion"/>.
/// </summary>
public sealed class Builds_CompletePromotion(int? Promotion_Id, string PromotionStatus_Name, string StatusOverriddenReason_Text)
{
    public void Execute() => DB.Builds_CompletePromotion(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text);
    public void ExecuteNonQuery() => DB.Builds_CompletePromotion(Promotion_Id, PromotionStatus_Name, StatusOverriddenReason_Text);
}
