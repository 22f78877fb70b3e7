namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeploymentPlans, with the columns its readers use.
/// </summary>
public sealed partial class DeploymentPlans
{
    public bool AllowLocalChanges_Indicator { get; set; }
    public int DeploymentPlan_Id { get; set; }
    public string DeploymentPlan_Name { get; set; }
    public byte[] OtterScript_Bytes { get; set; }
}
