namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of IssueSources_Extended, with the columns its readers use.
/// </summary>
public sealed partial class IssueSources_Extended
{
    public int? ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string IssueSource_Configuration { get; set; }
    public int IssueSource_Id { get; set; }
    public string IssueSource_Name { get; set; }
    public DateTime? Last_Pull_Date { get; set; }
}
