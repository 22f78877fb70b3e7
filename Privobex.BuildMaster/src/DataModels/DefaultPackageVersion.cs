/*
 * Four choices for picking a package version by default.
 */
namespace Privobex.BuildMaster.DataModels;

public enum DefaultPackageVersion
{
    Latest,
    Specific,
    BestMatch,
    PreviousBuild
}
