namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeploymentVariables, with the columns its readers use.
/// </summary>
public sealed partial class DeploymentVariables
{
    public string Variable_Name { get; set; }
    public byte[] Variable_Value { get; set; }
}
