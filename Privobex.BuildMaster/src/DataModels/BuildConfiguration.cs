/*
 * Build-level settings marked Persistent for serialization: the last Git pull request id, several
 * PG-prefixed scan values, and flags for artifact inspection and for skipped add-server and
 * add-config steps.
 */
using System;
using Privobex.Serialization;

namespace Privobex.BuildMaster.DataModels;

public class BuildConfiguration
{
    [Persistent]
    public string GitLastPullReqId { get; set; }

    [Persistent]
    public string PGVersion { get; set; }
    [Persistent]
    public string PGProject { get; set; }
    /// <summary>
    /// Null until a scan time has been set.
    /// </summary>
    [Persistent]
    public DateTime? PGLastScan { get; set; }
    [Persistent]
    public int PGLastCount { get; set; }
    [Persistent]
    public int PGLastUnstable { get; set; }

    [Persistent]
    public bool ArtifactsInspected { get; set; }

    [Persistent]
    public bool SkippedAddServer { get; set; }
    [Persistent]
    public bool SkippedAddConfig { get; set; }
}
