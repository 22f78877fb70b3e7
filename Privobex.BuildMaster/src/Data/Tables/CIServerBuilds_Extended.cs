namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of CIServerBuilds_Extended, with the columns its readers use.
/// </summary>
public sealed partial class CIServerBuilds_Extended
{
    public string CIBuild_Id { get; set; }
    public string CIBuild_Number { get; set; }
    public string Scope_Text { get; set; }
    public string Status_Text { get; set; }
}
