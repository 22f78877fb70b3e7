using System.Text;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications;

/// <summary>
/// An application's settings, stored as persisted-object XML in its ApplicationConfiguration_Xml
/// column.
/// </summary>
public sealed class ApplicationConfiguration
{
    [Persistent]
    public string Slug { get; set; }
    [Persistent]
    public ApplicationSources Sources { get; set; }
    [Persistent]
    public string CIBuildsNavText { get; set; }
    /// <summary>Markdown shown at the top of the application's build pages.</summary>
    [Persistent]
    public string BuildPagesText { get; set; }
    [Persistent]
    public bool UseLilGit { get; set; }
    [Persistent]
    public ArtifactStorageMode? ArtifactStorageMode { get; set; }
    [Persistent]
    public ReleaseUsageSettings ReleaseUsage { get; set; }
    /// <summary>
    /// Not stored here: the application's IssueTracking_AllowBuildMasterIssues_Indicator (the issue tracker
    /// settings page's toggle), which Applications_Extended fills in and the advanced settings page writes.
    /// </summary>
    public bool AllowBuildMasterIssues { get; set; }
    [Persistent]
    public string QuickSettingsTemplateName { get; set; }
    [Persistent]
    public string DefaultReleaseTemplateName { get; set; }
    [Persistent]
    public bool DisplayPlans { get; set; } = true;
    [Persistent]
    public bool DisplayPipelines { get; set; } = true;
    [Persistent]
    public bool DisplayIssues { get; set; } = true;
    [Persistent]
    public bool DisplayDatabases { get; set; } = true;
    [Persistent]
    public bool DisplayConfigurationFiles { get; set; } = true;
    [Persistent]
    public string ImportedPackageName { get; set; }
    [Persistent]
    public string ImportedPackageVersion { get; set; }
    [Persistent]
    public string[] ImportedPackageTags { get; set; }
    [Persistent]
    public string ImportedPackageIconUrl { get; set; }

    /// <summary>The configuration stored with the application, or null when it has none (or no such application).</summary>
    public static ApplicationConfiguration TryCreate(Applications_Extended application) => application?.ApplicationConfiguration;
    public static ApplicationConfiguration TryCreate(ApplicationId applicationId) => applicationId.IsGlobal ? null : TryCreate(ApplicationCache.GetApplication(applicationId));
    /// <summary>Reads the stored XML; empty XML gives null.</summary>
    public static ApplicationConfiguration TryParse(string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
            return null;
        return Persistence.TryDeserializeFromPersistedObjectXml<ApplicationConfiguration>(xml, out var config) ? config : null;
    }

    /// <summary>Lower-case letters and digits of the name, other runs of characters made one dash.</summary>
    public static string GenerateSlug(string applicationName)
    {
        var sb = new StringBuilder();
        foreach (var c in applicationName ?? string.Empty)
        {
            if (char.IsLetterOrDigit(c) && c < 128)
                sb.Append(char.ToLowerInvariant(c));
            else if (sb.Length > 0 && sb[sb.Length - 1] != '-')
                sb.Append('-');
        }
        return sb.ToString().Trim('-');
    }
}
