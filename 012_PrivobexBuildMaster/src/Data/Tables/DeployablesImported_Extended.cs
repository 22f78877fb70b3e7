namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of DeployablesImported_Extended, with the columns its readers use.
/// </summary>
public sealed partial class DeployablesImported_Extended
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public int ImportedFrom_Application_Id { get; set; }
    public string ImportedFrom_Application_Name { get; set; }
}
