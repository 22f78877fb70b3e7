namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of VariableDeclarations, with the columns its readers use.
/// </summary>
public sealed partial class VariableDeclarations
{
    public string DefaultValue_Text { get; set; }
    public bool Required_Indicator { get; set; }
    public string Scope_Code { get; set; }
    public int? Scoped_Environment_Id { get; set; }
    public string Scoped_PipelineStage_Name { get; set; }
    public int VariableDeclaration_Id { get; set; }
    public string Variable_Configuration { get; set; }
    public string Variable_Name { get; set; }
}
