namespace Privobex.BuildMaster.ConfigurationFiles;

/// <summary>
/// What <see cref="ConfigurationFileDeployer"/> deploys: a version of one instance of a
/// configuration file (the latest when <see cref="VersionNumber"/> is null), and where to.
/// </summary>
public sealed class ConfigurationFileDeploymentOptions
{
    public int? ConfigurationFileId { get; set; }
    public string InstanceName { get; set; }
    public int? VersionNumber { get; set; }
    /// <summary>The directory the file is written in; the working directory of the agent when null.</summary>
    public string TargetDirectory { get; set; }
    /// <summary>The file's name in the target directory; the stored file path when null.</summary>
    public string FileName { get; set; }
    /// <summary>One of <see cref="Data.Domains.ConfigurationFileVariableReplacementCodes"/>; none when null.</summary>
    public string VariableReplacementCode { get; set; }
    public bool AddDeploymentRecord { get; set; }
    public string UserName { get; set; }
}
