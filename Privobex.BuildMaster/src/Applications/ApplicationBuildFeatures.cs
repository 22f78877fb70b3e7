namespace Privobex.BuildMaster.Applications;

using System;

/// <summary>
/// Features available during the build phase.
/// </summary>
[Flags]
public enum ApplicationBuildFeatures
{
    /// <summary>
    /// Flags combine, so BuildOrDeployAsDockerContainer together with ManageDockerFiles is 3.
    /// </summary>
    None = 0,
    BuildOrDeployAsDockerContainer = 1 << 0,
    ManageDockerFiles = 1 << 1
}
