namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildApprovalsReceived_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildApprovalsReceived_Extended
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int Approval_Id { get; set; }
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public string Comments_Text { get; set; }
    public int Original_Requirement_Id { get; set; }
    public string PipelineStage_Name { get; set; }
    public string Pipeline_Name { get; set; }
    public DateTime Received_Date { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public string Requirement_Description { get; set; }
    public string RequirementType_Code { get; set; }
    public string User_Name { get; set; }
}
