/*
 * Turns one build promotion row into a JSON record of which build of which release was promoted,
 * by whom, its status and any manual override of that status.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedPromotion
{
    public ExportedPromotion()
	{
	}
    public ExportedPromotion(BuildPromotions_Extended p)
    {
        // Id carries the promotion row's own key into the export.
        this.Id = p.Promotion_Id;
        this.ReleaseNumber = p.Release_Number;
        this.BuildNumber = p.Build_Number;
        // Promoted_Date is converted without a null check, so every promotion exports a non-null
        // PromotedOn.
        this.PromotedOn = p.Promoted_Date.GetDateTimeOffset();
        this.PromotedBy = p.PromotedBy_Name;
        this.Comments = p.Comments_Text;
        this.PromotionStatus = p.PromotionStatus_Name;
        this.StatusOverriddenBy = p.StatusOverriddenBy_User_Name;
        // The null-conditional call leaves StatusOverriddenOn null when the row has no override
        // date, matching the nullable property.
        this.StatusOverriddenOn = p.StatusOverridden_Date?.GetDateTimeOffset();
        this.StatusOverriddenReason = p.StatusOverriddenReason_Text;
        // Forced copies the row's indicator as a plain bool.
        this.Forced = p.Forced_Indicator;
        this.PipelineStage = p.PipelineStage_Name;
    }
    public int Id { get; set; }
    public string ReleaseNumber { get; set; }
    public string BuildNumber { get; set; }
    public string PromotedBy { get; set; }
    public DateTimeOffset PromotedOn { get; set; }
    public string Comments { get; set; }
    public string PromotionStatus { get; set; }
    public string StatusOverriddenBy { get; set; }
    public string StatusOverriddenReason { get; set; }
    public DateTimeOffset? StatusOverriddenOn { get; set; }
    public bool Forced { get; set; }
    public string PipelineStage { get; set; }
}
