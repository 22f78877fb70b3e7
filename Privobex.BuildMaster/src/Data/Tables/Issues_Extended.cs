using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Issues_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Issues_Extended
{
    public int Application_Id { get; set; }
    public YNIndicator BuildMasterIssue_Indicator { get; set; }
    public DateTime? ClosedOn_Date { get; set; }
    public string ClosedOn_Original_Build_Number { get; set; }
    public YNIndicator Closed_Indicator { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public string Description_Text { get; set; }
    public string IssueTracker_IssueId_Text { get; set; }
    public string IssueTracker_IssueStatus_Text { get; set; }
    public string IssueTracker_IssueUrl_Text { get; set; }
    public int Issue_Id { get; set; }
    public int? Release_Id { get; set; }
    public string OpenedOn_Original_Build_Number { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public string Title_Text { get; set; }
    public string Type_Text { get; set; }
}
