namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFileVersions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFileVersions_Extended
{
    public int? ApplicationGroup_Id { get; set; }
    public int? Application_Id { get; set; }
    public int? ConfigurationFile_Id { get; set; }
    public int? Deployable_Id { get; set; }
    public int? Environment_Id { get; set; }
    public string FilePath_Text { get; set; }
    public byte[] File_Bytes { get; set; }
    public string Instance_Name { get; set; }
    public string Template_Instance_Name { get; set; }
    public int? Version_Number { get; set; }
}
