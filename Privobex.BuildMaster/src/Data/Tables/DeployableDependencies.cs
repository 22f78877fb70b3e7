namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeployableDependencies, with the columns its readers use.
/// </summary>
public sealed partial class DeployableDependencies
{
    public int Deployable_Id { get; set; }
    public int DependsOn_Deployable_Id { get; set; }
}
