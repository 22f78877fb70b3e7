namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Executions_Related, with the columns its readers use.
/// </summary>
public sealed partial class Executions_Related
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? Build_Id { get; set; }
    public string Build_Number { get; set; }
    public DateTime? CanceledOn_Date { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public DateTime? End_Date { get; set; }
    public int? Environment_Id { get; set; }
    public string ExecutionMode_Code { get; set; }
    public string ExecutionRunState_Code { get; set; }
    public string ExecutionStatus_Code { get; set; }
    public int Execution_Id { get; set; }
    public string ManualExecutionType_Name { get; set; }
    public string ManualExecution_Configuration { get; set; }
    public int? PipelineStageTarget_Index { get; set; }
    public string PipelineStage_Name { get; set; }
    public string Plan_Name { get; set; }
    public int? Promotion_Id { get; set; }
    public int? Release_Id { get; set; }
    public string Release_Name { get; set; }
    public DateTime Start_Date { get; set; }
}
