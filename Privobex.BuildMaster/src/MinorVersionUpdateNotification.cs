/*
 * Reminds when the server release is newer at the major or minor level, ignoring build and
 * revision numbers.
 */
using System;

namespace Privobex.BuildMaster;

public sealed class MinorVersionUpdateNotification : UpdateNotificationChecker
{
    public override string ConfigValue => NextMinorVersion;
    public override string Description => $"When a newer minor version is released (i.e. v{InstalledBuildMasterVersion.Major}.{InstalledBuildMasterVersion.Minor + 1} or later)";

    public override bool ShouldShowReminder(Version serverLatestVersion)
    {
        // With 3.4 installed, 3.5 or 4.0 trigger a reminder, but 3.4.9 and 2.9 do not.
        return serverLatestVersion.Major > InstalledBuildMasterVersion.Major
            || (serverLatestVersion.Major == InstalledBuildMasterVersion.Major && serverLatestVersion.Minor > InstalledBuildMasterVersion.Minor);
    }
}
