namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The promoted build and its application (read by the promotion details and execution pages).
/// </summary>
public sealed partial class BuildPromotions_Extended
{
    public int Application_Id { get; set; }
    public int Build_Id { get; set; }
}
