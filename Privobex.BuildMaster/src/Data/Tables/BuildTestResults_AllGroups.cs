namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildTestResults_AllGroups, with the columns its readers use.
/// </summary>
public sealed partial class BuildTestResults_AllGroups
{
    public string Group_Name { get; set; }
}
