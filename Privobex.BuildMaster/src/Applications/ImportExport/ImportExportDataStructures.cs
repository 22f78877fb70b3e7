/*
 * Holds helper and data types for the import. These are an extension that reads a DateTime as UTC
 * and converts it to local time, a record of item counts per list, and the small JSON shape of a
 * package's metadata with its Newtonsoft property names.
 */
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

internal static class InternalExtensions
{
    /// <summary>
    /// Setting the kind to Unspecified drops any Local or Utc mark, so the clock value is taken as
    /// UTC whatever its kind. For example, 12:00 marked Local becomes 12:00 UTC before ToLocalTime
    /// shifts it.
    /// </summary>
    public static DateTimeOffset GetDateTimeOffset(this DateTime dateTime)
        => new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), TimeSpan.Zero).ToLocalTime();
}

/// <summary>
/// Counts per kind of item, serialized under their default property names; the import base uses
/// ScriptAssets, BuildFiles, Plans, Pipelines and RepositoryMonitors as progress denominators.
/// </summary>
[JsonObject]
public sealed class ListCounts
{
    public int Releases { get; set; }
    public int Builds { get; set; }
    public int Promotions { get; set; }
    public int ConfigFiles { get; set; }
    public int ChangeScripts { get; set; }
    public int Executions { get; set; }
    public int Issues { get; set; }
    public int LogScopes { get; set; }
    public int LogEntries { get; set; }
    public int Pipelines { get; set; }
    public int Plans { get; set; }
    public int Privileges { get; set; }
    public int ScriptAssets { get; set; }
    public int BuildFiles { get; set; }
    public int TextTemplates { get; set; }
    public int Credentials { get; set; }
    public int RepositoryMonitors { get; set; }
    public int Artifacts { get; set; }
    public int SecureResources { get; set; }
}

/// <summary>
/// Tags and Icon are left out of written JSON when null, and the two underscore-prefixed names hold
/// the export time and the product version.
/// </summary>
[JsonObject]
public sealed class MinimalUpackData
{
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("title")]
    public string Title { get; set; }
    [JsonProperty("version")]
    public string Version { get; set; }
    [JsonProperty("description")]
    public string Description { get; set; }
    [JsonProperty("_exportDate")]
    public DateTimeOffset? ExportDate { get; set; }
    [JsonProperty("_bmVersion")]
    public string BuildMasterVersion { get; set; }
    [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
    public string[] Tags { get; set; }
    [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
    public string Icon { get; set; }
}
