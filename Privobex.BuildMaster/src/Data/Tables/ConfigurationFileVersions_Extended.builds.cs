namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The columns the older change history page reads: who made each version, when and why, and
/// whether its file is active.
/// </summary>
public sealed partial class ConfigurationFileVersions_Extended
{
    public string CreatedBy_User_Name { get; set; }
    public DateTime CreatedOn_Date { get; set; }
    public string VersionNotes_Text { get; set; }
    public bool ConfigurationFile_Active_Indicator { get; set; }
    /// <summary>Files have no deployable in this schema, so this is always null; the page names a file by its path alone.</summary>
    public string Deployable_Name { get; set; }
}
