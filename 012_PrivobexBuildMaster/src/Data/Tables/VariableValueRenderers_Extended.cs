namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of VariableValueRenderers_Extended, with the columns its readers use.
/// </summary>
public sealed partial class VariableValueRenderers_Extended
{
    public string Render_Text { get; set; }
    public int VariableValueRenderer_Id { get; set; }
}
