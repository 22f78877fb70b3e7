namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeployablesImported_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DeployablesImported_Extended : IDeployableData
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public string ModifiedBy_User_Name { get; set; }
    public DateTime? ModifiedOn_Date { get; set; }
    public int Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public int ImportedFrom_Application_Id { get; set; }
    public string ImportedFrom_Application_Name { get; set; }
}
