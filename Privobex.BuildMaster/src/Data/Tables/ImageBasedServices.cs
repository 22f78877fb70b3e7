namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ImageBasedServices, with the columns its readers use.
/// </summary>
public sealed partial class ImageBasedServices
{
    public string Capabilities_Csv { get; set; }
    public int ImageBasedService_Id { get; set; }
    public string ImageBasedService_Name { get; set; }
    public string Repository_Name { get; set; }
    public string TagFilter_Text { get; set; }
    public string Credential_Name { get; set; }
}
