namespace Privobex.BuildMaster.Extensibility.RepositoryMonitors;

/// <summary>
/// How the pages show a kind of repository monitor: as a scheduled job (a cron schedule alone), with
/// branches or not, and whether it may only be created globally.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class RepositoryMonitorPropertiesAttribute : Attribute
{
    public bool UseScheduleUI { get; set; }
    public bool HasBranches { get; set; } = true;
    public bool SystemOnly { get; set; }
}
