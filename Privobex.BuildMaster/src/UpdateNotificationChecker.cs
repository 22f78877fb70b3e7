/*
 * Base for update-reminder policies: each subclass supplies a stored config value, a description
 * and a version test against the installed version, read from this assembly's metadata.
 */
using System;

namespace Privobex.BuildMaster;

/// <summary>
/// Determines when end users are told about available updates to this BuildMaster installation.
/// </summary>
public abstract class UpdateNotificationChecker
{
    public static Version InstalledBuildMasterVersion => typeof(UpdateNotificationChecker).Assembly.GetName().Version!;
    
    /// <summary>
    /// Exact, case-sensitive match; anything else, including null or empty, yields the never-show
    /// policy.
    /// </summary>
    public static UpdateNotificationChecker CreateFromConfigValue(string value)
    {
        if (value == AsSoonAsAvailable) return new ImmediatelyShowUpdateNotification();
        if (value == NextMajorVersion) return new MajorVersionUpdateNotification();
        if (value == NextMinorVersion) return new MinorVersionUpdateNotification();
        return new NeverShowUpdateNotification();
    }

    public abstract string ConfigValue { get; }
    public abstract string Description { get; }

    public abstract bool ShouldShowReminder(Version serverLatestVersion);

    /// <summary>
    /// Round-trips: CreateFromConfigValue(x.ToString()) yields the same policy type.
    /// </summary>
    public override string ToString() => ConfigValue;

    /// <summary>
    /// Keys equal their field names, e.g. "NextMajorVersion".
    /// </summary>
    protected static readonly string NextMajorVersion = nameof(NextMajorVersion);
    protected static readonly string NextMinorVersion = nameof(NextMinorVersion);
    protected static readonly string AsSoonAsAvailable = nameof(AsSoonAsAvailable);
}
