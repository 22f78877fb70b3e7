namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The promotion's build and application, which the execution pages read.
/// </summary>
public sealed partial class BuildPromotions_Extended
{
    public int Application_Id { get; set; }
    public int Build_Id { get; set; }
}
