namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildOutputs, with the columns its readers use.
/// </summary>
public sealed partial class BuildOutputs
{
    public int Execution_Id { get; set; }
    public int Output_Sequence { get; set; }
    public string Output_Name { get; set; }
    public string OutputType_Code { get; set; }
}
