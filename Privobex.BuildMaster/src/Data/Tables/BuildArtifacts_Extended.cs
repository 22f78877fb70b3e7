namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildArtifacts_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildArtifacts_Extended
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public string Artifact_Name { get; set; }
    public string Artifact_Path { get; set; }
    public int? Execution_Id { get; set; }
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public DateTime? Created_Date { get; set; }
    public int? Deployable_Id { get; set; }
    public string Deployable_Name { get; set; }
    public string Release_Number { get; set; }
}
