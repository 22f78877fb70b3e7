/*
 * Unnumbered, so Required is 0 and is the default value.
 */
namespace Privobex.BuildMaster.Applications;

public enum ReleaseUsageSettings
{
    Required,
    Optional,
    Disabled
}
