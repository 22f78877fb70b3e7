using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Packages_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Packages_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? Application_Id { get; set; }
    public string Feed_Url { get; set; }
    public byte[] InitialMetadata_SHA1_Bytes { get; set; }
    public string PackageSourceType_Code { get; set; }
    public string PackageSource_Name { get; set; }
    public string PackageType_Code { get; set; }
    public int Package_Id { get; set; }
    public string Package_Name { get; set; }
    public string Version_Text { get; set; }
}
