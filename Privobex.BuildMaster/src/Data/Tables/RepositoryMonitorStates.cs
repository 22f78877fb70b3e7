namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RepositoryMonitorStates: the last commit a repository monitor saw on a branch.
/// </summary>
public sealed partial class RepositoryMonitorStates
{
    public int RepositoryMonitor_Id { get; set; }
    public string Branch_Name { get; set; }
    public string RepositoryState_Configuration { get; set; }
}
