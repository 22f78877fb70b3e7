namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Environments_Extended
{
    /// <summary>Where the environment stands in the dashboards' columns.</summary>
    public int Display_Sequence { get; set; }
}
