namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildTestResults_TestGroupResults, with the columns its readers use.
/// </summary>
public sealed partial class BuildTestResults_TestGroupResults
{
}
