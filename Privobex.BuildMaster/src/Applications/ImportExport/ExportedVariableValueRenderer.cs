using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

#nullable enable

/// <summary>
/// How one of the application's variables is shown, as the package's app.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedVariableValueRenderer
{
    public string? VariableName { get; set; }
    public string? RenderExpression { get; set; }
}
