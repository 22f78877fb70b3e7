namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Applications_LatestEnvironmentExecutions, with the columns its readers use.
/// </summary>
public sealed partial class Applications_LatestEnvironmentExecutions
{
}
