namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A deployment plan's link to an action group (one row per plan action group that uses the group).
/// </summary>
public sealed partial class ActionGroupUsage_Slim
{
    public int DeploymentPlanActionGroup_Id { get; set; }
    public int DeploymentPlan_Id { get; set; }
}
