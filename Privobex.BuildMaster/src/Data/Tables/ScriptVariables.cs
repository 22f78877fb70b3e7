namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ScriptVariables (an ambient variable set for a legacy script), with the columns its
/// readers use.
/// </summary>
public sealed partial class ScriptVariables
{
    public string ScriptVariable_Name { get; set; }
    public string Value_Text { get; set; }
}
