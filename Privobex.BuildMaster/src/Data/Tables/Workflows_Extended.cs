namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Workflows_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Workflows_Extended
{
    public string Active_Indicator { get; set; }
    public bool AllowLocalChanges_Indicator { get; set; }
    public string AllowOutOfSequencePromotions_Indicator { get; set; }
    public int Application_Id { get; set; }
    public string AutoCancelReleases_Indicator { get; set; }
    public string AutoDeployRelease_Indicator { get; set; }
    public string AutoIncrementRelease_Indicator { get; set; }
    public string BuildImporterTemplate_Configuration { get; set; }
    public string Build_AutoPromote_Indicator { get; set; }
    public int? Build_DeploymentPlan_Id { get; set; }
    public string Build_DeploymentPlan_Name { get; set; }
    public string Color_Code { get; set; }
    public string Global_Indicator { get; set; }
    public int? Single_Application_Id { get; set; }
    public int Workflow_Id { get; set; }
    public string Workflow_Name { get; set; }
}
