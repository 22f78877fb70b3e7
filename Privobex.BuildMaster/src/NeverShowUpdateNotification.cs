/*
 * Opt-out policy that suppresses every reminder.
 */
using System;

namespace Privobex.BuildMaster;

public sealed class NeverShowUpdateNotification : UpdateNotificationChecker
{
    /// <summary>
    /// The factory maps this, like any unrecognized value, back here.
    /// </summary>
    public override string ConfigValue => string.Empty;
    public override string Description => "Do not show any update alert notifications";

    public override bool ShouldShowReminder(Version serverLatestVersion) => false;
}
