namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ApplicationDeploymentPlans, with the columns its readers use.
/// </summary>
public sealed partial class ApplicationDeploymentPlans
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int DeploymentPlan_Id { get; set; }
    public string DeploymentPlan_Name { get; set; }
    public int? Environment_Id { get; set; }
    public string Environment_Name { get; set; }
    public int? Workflow_Id { get; set; }
    public string Workflow_Name { get; set; }
    public int? Workflow_Step_Sequence { get; set; }
}
