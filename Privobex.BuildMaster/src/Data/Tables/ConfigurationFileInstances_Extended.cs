using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ConfigurationFileInstances_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ConfigurationFileInstances_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? Application_Id { get; set; }
    public int ConfigurationFile_Id { get; set; }
    public int? Display_Sequence { get; set; }
    public string EditorType_Code { get; set; }
    public int Environment_Id { get; set; }
    public string Instance_Name { get; set; }
    public byte[] LatestVersion_File_Bytes { get; set; }
    public int? LatestVersion_Version_Number { get; set; }
    public YNIndicator Template_Indicator { get; set; }
    public string Template_Instance_Name { get; set; }
    public string TransformType_Code { get; set; }
}
