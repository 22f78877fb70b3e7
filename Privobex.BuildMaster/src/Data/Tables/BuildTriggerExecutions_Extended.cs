namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildTriggerExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildTriggerExecutions_Extended
{
    public int? Application_Id { get; set; }
    public string Plan_Name { get; set; }
    public int? RepositoryMonitor_Id { get; set; }
}
