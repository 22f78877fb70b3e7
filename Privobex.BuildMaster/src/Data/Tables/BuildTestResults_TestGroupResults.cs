namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildTestResults_TestGroupResults, with the columns its readers use.
/// </summary>
public sealed partial class BuildTestResults_TestGroupResults
{
    public int Execution_Id { get; set; }
    public string Group_Name { get; set; }
    public int Total_Tests { get; set; }
    public int Passed_Tests { get; set; }
}
