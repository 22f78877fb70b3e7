namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildTestResults_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildTestResults_Extended
{
    public string Application_Name { get; set; }
    public int Execution_Id { get; set; }
    public string Group_Name { get; set; }
    public int TestDuration_Milliseconds { get; set; }
    public DateTime? TestEnded_Date { get; set; }
    public DateTime? TestStarted_Date { get; set; }
    public string TestStatus_Code { get; set; }
    public string Test_Name { get; set; }
    public int? Test_Sequence { get; set; }
}
