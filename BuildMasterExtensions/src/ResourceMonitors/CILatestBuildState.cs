/*
 * Records one CI build as a monitor state keyed by its build ID, which is compared and hashed
 * case-insensitively. Only the ID is persisted; the database row is held in memory only when the
 * state is created from one.
 */
using System;
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors;

[DisplayName("Build")]
public sealed class CILatestBuildState : ResourceMonitorState
{
    [Persistent]
    public string BuildId { get; set; }
    internal Data.Tables.CIServerBuilds_Extended BuildInfo { get; }

    public CILatestBuildState()
    {
    }
    internal CILatestBuildState(Data.Tables.CIServerBuilds_Extended buildInfo)
    {
        this.BuildId = buildInfo.CIBuild_Id;
        this.BuildInfo = buildInfo;
    }

    public override bool Equals(ResourceMonitorState other) => 
        other is CILatestBuildState ciOther && string.Equals(this.BuildId, ciOther.BuildId, StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// A null ID hashes like an empty string, and IDs differing only in case hash alike, matching
    /// Equals.
    /// </summary>
    public override int GetHashCode() =>
        StringComparer.OrdinalIgnoreCase.GetHashCode(this.BuildId ?? string.Empty);
    public override RichDescription GetDescription() =>
        new(this.BuildId);
}
