using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A deployment execution of a promotion as the package's executions.json holds it; Id and
/// PromotionId are the exporting server's ids.
/// </summary>
[JsonObject]
public sealed class ExportedExecution
{
    public int Id { get; set; }
    public int PromotionId { get; set; }
    public string Environment { get; set; }
    public string Plan { get; set; }
    public int? PipelineStageTargetIndex { get; set; }
    public string ExecutionStatus { get; set; }
    public string ExecutionRunState { get; set; }
    public DateTimeOffset StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public string CreatedBy { get; set; }
    public DateTimeOffset CreatedOn { get; set; }
    public string CanceledBy { get; set; }
    public DateTimeOffset? CanceledOn { get; set; }
}
