namespace Privobex.BuildMaster.Applications;

using System;

/// <summary>
/// Features an Application can be building from.
/// </summary>
[Flags]
public enum ApplicationSources
{
    /// <summary>
    /// Bit flags, so one application may list several sources, e.g. Git|Docker is 5.
    /// </summary>
    None = 0,
    Git = 1 << 0,
    CI = 1 << 1,
    Docker = 1 << 2,
}
