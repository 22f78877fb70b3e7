namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The application of the container's build (read by the build overview's container actions).
/// </summary>
public sealed partial class Containers_Extended
{
    public int? Application_Id { get; set; }
}
