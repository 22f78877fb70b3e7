namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ReleaseDeployables_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ReleaseDeployables_Extended
{
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public string InclusionType_Code { get; set; }
    public int? Referenced_Application_Id { get; set; }
    public string Referenced_Application_Name { get; set; }
    public string Referenced_Pipeline_Name { get; set; }
    public int? Referenced_Release_Id { get; set; }
    public string Referenced_Release_Name { get; set; }
    public string Referenced_Release_Number { get; set; }
    public int Release_Id { get; set; }
    public string Release_Number { get; set; }
}
