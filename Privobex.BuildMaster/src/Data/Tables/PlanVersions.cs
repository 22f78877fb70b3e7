namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of PlanVersions, with the columns its readers use.
/// </summary>
public sealed partial class PlanVersions
{
}
