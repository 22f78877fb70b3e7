namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class BuildPromotionRequirements_Extended
{
    /// <summary>An extension-based requirement as persisted-object XML (none for an approval).</summary>
    public string Requirement_Configuration { get; set; }
}
