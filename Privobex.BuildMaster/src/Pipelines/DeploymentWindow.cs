/*
 * Describes a deployment window as optional day names plus start and end time strings, parsed
 * again on each read and rendered as a rich description. Days is left out of JSON when null, and
 * the parsed Start and End are never serialized.
 */
using System;
using Privobex.BuildMaster.Extensibility;
using Privobex.Documentation;
using Privobex.Serialization;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Pipelines;

public sealed class DeploymentWindow
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string[]? Days { get; set; }
    public string? StartTime { get; set; }
    public string? EndTime { get; set; }
    [JsonIgnore]
    public DateTimeOffset? Start => DateTimeOffset.TryParse(this.StartTime, out var dt) ? dt : null;
    [JsonIgnore]
    public DateTimeOffset? End => DateTimeOffset.TryParse(this.EndTime, out var dt) ? dt : null;

    /// <summary>
    /// Gets a rich description of the deployment window.
    /// </summary>
    public RichDescription GetDescription()
    {
        // If either time string is null or fails to parse, only the invalid message is returned
        // and no partial range is shown.
        if (!this.Start.HasValue || !this.End.HasValue)
            return new RichDescription("Invalid deployment window.");

        var desc = new RichDescription();
        desc.AppendContent(this.Start.Value.LocalDateTime.ToShortTimeString(), " - ", this.End.Value.LocalDateTime.ToShortTimeString());

        // The days suffix is added only for a non-empty array; for example, Days of Mon and Tue
        // appends "(Mon, Tue)" after the time range.
        if ((this.Days?.Length ?? 0) > 0)
        {
            desc.AppendContent("(", string.Join(", ", this.Days!), ")");
        }

        return desc;
    }
}
