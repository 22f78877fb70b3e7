namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeploymentPlans, with the columns its readers use.
/// </summary>
public sealed partial class DeploymentPlans
{
}
