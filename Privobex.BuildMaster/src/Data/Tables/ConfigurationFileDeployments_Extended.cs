namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFileDeployments_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFileDeployments_Extended
{
    public int? Application_Id { get; set; }
    public string Build_Number { get; set; }
    public string ConfigurationFile_Name { get; set; }
    public string DeployedBy_User_Name { get; set; }
    public DateTime DeployedOn_Date { get; set; }
    public string DeployedTo_Path { get; set; }
    public string Environment_Name { get; set; }
    public int? Execution_Id { get; set; }
    public string FilePath_Text { get; set; }
    public string Release_Name { get; set; }
    public string Server_Name { get; set; }
    public int? Version_Number { get; set; }
}
