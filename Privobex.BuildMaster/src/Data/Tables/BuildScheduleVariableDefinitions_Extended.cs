namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of BuildScheduleVariableDefinitions_Extended, with the columns its readers use.
/// </summary>
public sealed partial class BuildScheduleVariableDefinitions_Extended
{
    public string DefaultValue_Text { get; set; }
    public string Value_Text { get; set; }
    public string Variable_Name { get; set; }
}
