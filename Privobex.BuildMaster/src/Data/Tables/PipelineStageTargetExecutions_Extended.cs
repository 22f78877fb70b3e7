namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PipelineStageTargetExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class PipelineStageTargetExecutions_Extended : Privobex.BuildMaster.Data.IBuildData
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string BuildStatus_Name { get; set; }
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public string CanceledBy_User_Name { get; set; }
    public DateTime? CanceledOn_Date { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public DateTime? ExecutionEnded_Date { get; set; }
    public string ExecutionRunState_Code { get; set; }
    public DateTime ExecutionStart_Date { get; set; }
    public string ExecutionStatus_Code { get; set; }
    public int Execution_Id { get; set; }
    public int? PipelineStageDeploymentExecution_Id { get; set; }
    public int? PipelineStageTarget_Index { get; set; }
    public string PipelineStage_Name { get; set; }
    public int? Promotion_Id { get; set; }
    public string Pipeline_Name { get; set; }
    public string Plan_Name { get; set; }
    public DateTime? Promoted_Date { get; set; }
    public string PromotionStatus_Name { get; set; }
    public int? Release_Id { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
}
