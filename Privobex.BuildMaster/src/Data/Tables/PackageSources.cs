namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PackageSources, with the columns its readers use.
/// </summary>
public sealed partial class PackageSources
{
    public int PackageSource_Id { get; set; }
    public string PackageSource_Name { get; set; }
    public string Feed_Url { get; set; }
    public string Credential_Name { get; set; }
    public string PackageSourceType_Code { get; set; }
}
