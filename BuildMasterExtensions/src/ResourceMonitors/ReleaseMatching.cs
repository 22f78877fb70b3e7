namespace Privobex.BuildMaster.Extensibility.ResourceMonitors;

/// <summary>
/// Defines the action taken when a resource monitor is triggered.
/// </summary>
public enum TriggerAction
{
    /// <summary>
    /// Don't start a release or pipeline
    /// </summary>
    Nothing,

    /// <summary>
    /// Create a pipeline build
    /// </summary>
    CreatePipelineBuild,
    /// <summary>
    /// Create a release build
    /// </summary>
    CreateReleaseBuild,
    /// <summary>
    /// Create an ad-hoc build
    /// </summary>
    CreateAdHocBuild,
    /// <summary>
    /// Run a resource monitor trigger script
    /// </summary>
    ExecuteScript
}
/// <summary>
/// Defines release matching behavior for resource monitors.
/// </summary>
public enum ReleaseMatching
{
    /// <summary>
    /// Match by package branch.
    /// </summary>
    Branch,
    /// <summary>
    /// Match by pipeline.
    /// </summary>
    Pipeline,
    /// <summary>
    /// Match by release number.
    /// </summary>
    ReleaseNumber
}
