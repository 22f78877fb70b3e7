namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of ScriptParameters (a parameter a legacy script takes), with the columns its readers use.
/// </summary>
public sealed partial class ScriptParameters
{
    public string Parameter_Name { get; set; }
    public string ParameterType_Code { get; set; }
    public string DefaultValue_Text { get; set; }
    public string Description_Text { get; set; }
}
