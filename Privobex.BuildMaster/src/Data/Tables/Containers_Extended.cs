using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Containers_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Containers_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? AddedToBuildIn_Execution_Id { get; set; }
    public int? ContainerSource_Id { get; set; }
    public string ContainerSource_Name { get; set; }
    public int Container_Id { get; set; }
    public string Image_Digest { get; set; }
    public string Repository_Name { get; set; }
    public string SecureResource_Name { get; set; }
    public string Tag_Name { get; set; }
}
