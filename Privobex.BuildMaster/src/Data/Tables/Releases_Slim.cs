namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Releases_Slim, with the columns its readers use.
/// </summary>
public sealed partial class Releases_Slim : Privobex.BuildMaster.Data.IReleaseData
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string BuildImporterTemplate_Configuration { get; set; }
    public string CancelledBy_User_Name { get; set; }
    public DateTime? CancelledOn_Date { get; set; }
    public string CancelledReason_Text { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public string Furthest_Build_Number { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
    public string Notes_Text { get; set; }
    public string Pipeline_Color { get; set; }
    public int? Pipeline_Id { get; set; }
    public string Pipeline_Name { get; set; }
    public string ReleaseStatus_Name { get; set; }
    public string ReleaseTemplate_Name { get; set; }
    public int Release_Id { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public long Release_Sequence { get; set; }
    public DateTime? Target_Date { get; set; }
    public int? Workflow_Id { get; set; }
}
