/*
 * Bit flags for item kinds, combined with |; None selects no kind.
 */
namespace Privobex.BuildMaster.Calendars.Filters;

using System;

[Flags]
public enum ViewItemType
{
    None = 0,
    Deployments = 1 << 0,
    DeploymentWindows = 1 << 1,
    ReleaseTargetDates = 1 << 2,
    ScheduledDeployments = 1 << 3,
}
