namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of VariableDefinitions_Extended: an older system variable, its scope and the names of what it is scoped to.
/// </summary>
public sealed partial class VariableDefinitions_Extended
{
    public int VariableDefinition_Id { get; set; }
    public string Variable_Name { get; set; }
    public int? Environment_Id { get; set; }
    public int? Server_Id { get; set; }
    public int? ApplicationGroup_Id { get; set; }
    public int? Application_Id { get; set; }
    public int? Deployable_Id { get; set; }
    public string Value_Text { get; set; }
    public bool ConvertExpressions_Indicator { get; set; }
    public string Scope_Code { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public string Application_Name { get; set; }
    public string Deployable_Name { get; set; }
    public string Environment_Name { get; set; }
    public string Server_Name { get; set; }
}
