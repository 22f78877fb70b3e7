using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// The application itself as the package's app.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedApplication
{
    public string Description { get; set; }
    public string ApplicationGroup { get; set; }
    public string ReleaseNumberScheme { get; set; }
    public string BuildNumberScheme { get; set; }
    public ApplicationConfiguration AdvancedConfiguration { get; set; } = new();
    public ExportedVariable[] Variables { get; set; } = [];
    public ExportedVariableValueRenderer[] VariableValueRenderers { get; set; } = [];
}
