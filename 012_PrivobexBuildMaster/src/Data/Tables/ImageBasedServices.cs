namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ImageBasedServices, with the columns its readers use.
/// </summary>
public sealed partial class ImageBasedServices
{
    public string Capabilities_Csv { get; set; }
    public string ImageBasedService_Name { get; set; }
}
