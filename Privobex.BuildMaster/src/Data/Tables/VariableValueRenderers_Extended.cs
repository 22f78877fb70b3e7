namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of VariableValueRenderers_Extended, with the columns its readers use.
/// </summary>
public sealed partial class VariableValueRenderers_Extended
{
    public int? Application_Id { get; set; }
    public string Application_Name { get; set; }
    public int? ApplicationGroup_Id { get; set; }
    public string ApplicationGroup_Name { get; set; }
    public string Variable_Name { get; set; }
    public string Render_Text { get; set; }
    public int VariableValueRenderer_Id { get; set; }
}
