using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of WorkflowSteps_Extended, with the columns its readers use.
/// </summary>
public sealed partial class WorkflowSteps_Extended
{
    public YNIndicator AutoPromote_Indicator { get; set; }
    public int? DeploymentPlan_Id { get; set; }
    public string DeploymentPlan_Name { get; set; }
    public int Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? Next_Environment_Id { get; set; }
    public int Step_Sequence { get; set; }
    public int Workflow_Id { get; set; }
}
