using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFiles_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFiles_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int Application_Id { get; set; }
    public int ConfigurationFile_Id { get; set; }
    public string ConfigurationFile_Name { get; set; }
    public int? Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public string Description_Text { get; set; }
    public string FilePath_Text { get; set; }
    public DateTime? LatestDeployment_DeployedOn_Date { get; set; }
    public string LatestDeployment_Server_Name { get; set; }
    public int? LatestVersion_Version_Number { get; set; }
    public string VariableReplacement_Code { get; set; }
}
