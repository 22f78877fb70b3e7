namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class WorkflowSteps_Extended
{
    public string Workflow_Name { get; set; }
}
