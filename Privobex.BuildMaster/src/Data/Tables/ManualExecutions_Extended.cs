namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ManualExecutions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class ManualExecutions_Extended
{
    public string ExecutionType_Name { get; set; }
    public string Execution_Configuration { get; set; }
    public int Execution_Id { get; set; }
    public DateTime Start_Date { get; set; }
}
