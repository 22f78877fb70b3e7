using Privobex.Serialization;

namespace Privobex.BuildMaster.SetupTemplates;

/// <summary>
/// The advanced application settings a setup template recommends: each set value names the
/// <see cref="Applications.ApplicationConfiguration"/> property of the same name; null leaves it as it is.
/// </summary>
public sealed class ApplicationConfigurationTemplate
{
    [Persistent]
    public bool? AllowBuildMasterIssues { get; set; }
    [Persistent]
    public bool? UseLilGit { get; set; }
    [Persistent]
    public bool? DisplayPlans { get; set; }
    [Persistent]
    public bool? DisplayPipelines { get; set; }
    [Persistent]
    public bool? DisplayIssues { get; set; }
    [Persistent]
    public bool? DisplayDatabases { get; set; }
    [Persistent]
    public bool? DisplayConfigurationFiles { get; set; }
}
