namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeploymentVariables, with the columns its readers use.
/// </summary>
public sealed partial class DeploymentVariables
{
}
