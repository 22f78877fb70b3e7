/*
 * Reminds only when the server's major version exceeds the installed one, ignoring minor, build
 * and revision differences.
 */
using System;

namespace Privobex.BuildMaster;

public sealed class MajorVersionUpdateNotification : UpdateNotificationChecker
{
    public override bool ShouldShowReminder(Version serverLatestVersion)
    {
        return serverLatestVersion.Major > InstalledBuildMasterVersion.Major;
    }

    public override string ConfigValue => NextMajorVersion;
    /// <summary>
    /// With 4.x installed, the text reads v5.0.
    /// </summary>
    public override string Description => $"When a newer major version is released (i.e. v{InstalledBuildMasterVersion.Major + 1}.0 or later)";
}
