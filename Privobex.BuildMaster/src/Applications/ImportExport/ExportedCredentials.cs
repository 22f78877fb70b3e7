using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// A credential of the application as the package's credentials.json holds it.
/// </summary>
[JsonObject]
public sealed class ExportedCredentials
{
    public string Name { get; set; }
    public string Environment { get; set; }
    public string Type { get; set; }
    public string Config { get; set; }
    public bool AllowFunctionAccess { get; set; }
}
