namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Pipelines_UsedByApplications, with the columns its readers use.
/// </summary>
public sealed partial class Pipelines_UsedByApplications
{
    public int? Application_Id { get; set; }
    public string Pipeline_Name { get; set; }
}
