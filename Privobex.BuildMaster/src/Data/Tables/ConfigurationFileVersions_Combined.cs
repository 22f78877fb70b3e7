namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFileVersions_Combined, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFileVersions_Combined
{
    public int ConfigurationFile_Id { get; set; }
    public string VersionNotes_Text { get; set; }
    public string Version_CreatedBy_User_Name { get; set; }
    public DateTime? Version_CreatedOn_Date { get; set; }
    public int Version_Number { get; set; }
}
