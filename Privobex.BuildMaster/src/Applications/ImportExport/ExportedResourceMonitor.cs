/*
 * Copies a resource monitor's stored configuration, trigger configuration, resource name and
 * inactive flag as plain values for export.
 */
using Privobex.BuildMaster.Data.Tables;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

[JsonObject]
public sealed class ExportedResourceMonitor
{
    public ExportedResourceMonitor()
    {
    }
    public ExportedResourceMonitor(ResourceMonitors_Extended m)
    {
        this.Config = m.ResourceMonitor_Configuration;
        this.Trigger = m.Trigger_Configuration;
        this.Resource = m.SecureResource_Name;
        this.Inactive = m.Inactive_Indicator;
    }

    public string Config { get; set; }
    public string Trigger { get; set; }
    public string Resource { get; set; }
    /// <summary>
    /// Inactive is a nullable bool, so a missing or null flag round-trips as null and not as false.
    /// </summary>
    public bool? Inactive { get; set; }
}
