/*
 * Settings for a package attached to a build template: its source, its name, the rule for choosing
 * its version, and the fixed version used by the Specific rule. In JSON, the rule is written by
 * name and SpecificVersion is left out when it is null.
 */
using Privobex.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Privobex.BuildMaster.DataModels;

[SlimSerializable]
public sealed class TemplatePackage
{
    [Persistent]
    public string? PackageSource { get; set; }
    [Persistent]
    public string? Name { get; set; }
    [Persistent]
    [JsonConverter(typeof(StringEnumConverter))]
    public DefaultPackageVersion DefaultPackageVersion { get; set; }
    [Persistent]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public string? SpecificVersion { get; set; }
}
