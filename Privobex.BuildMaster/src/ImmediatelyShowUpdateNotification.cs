/*
 * Reminds about any newer server release, however small the version step.
 */
using System;

namespace Privobex.BuildMaster;

public sealed class ImmediatelyShowUpdateNotification : UpdateNotificationChecker
{
    public override string ConfigValue => AsSoonAsAvailable;
    public override string Description => "As soon as they become available";

    public override bool ShouldShowReminder(Version serverLatestVersion)
    {
        // Full Version comparison, so 3.2.1 against an installed 3.2.0 triggers a reminder.
        return serverLatestVersion > InstalledBuildMasterVersion;
    }
}
